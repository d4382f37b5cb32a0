/*
 * Stores whether each of 16 levels is available, with only level 0 available by default, and reads
 * and writes this as a JSON array of 16 booleans.
 */
using LitJson;

public class VISA_LevelAvailable
{
    private const int NumLevels = 16;

    private bool[] available;

    private void SetToDefault()
    {
        for (int i = 0; i < NumLevels; i++)
        {
            available[i] = false;
        }
        available[0] = true;
    }

    /// <summary>
    /// There is no range check beyond the array's own, so an index outside 0 to 15 throws.
    /// </summary>
    public bool this[int diffi]
    {
        get
        {
            return available[diffi];
        }
        set
        {
            available[diffi] = value;
        }
    }

    /// <summary>
    /// Copies every flag from other and returns true if at least one of them differed.
    /// </summary>
    public bool SetAllValues(VISA_LevelAvailable other)
    {
        bool somethingChanged = false;

        for (int i = 0; i < NumLevels; i++)
        {
            var otherVal = other[i];
            if (available[i] != otherVal)
            {
                somethingChanged = true;
                available[i] = otherVal;
            }
        }

        return somethingChanged;
    }

    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
        for (int i = 0; i < NumLevels; i++)
        {
            writer.Write(available[i]);
        }
        writer.WriteArrayEnd();
    }

    public VISA_LevelAvailable()
    {
        available = new bool[NumLevels];
        SetToDefault();
    }

    /// <summary>
    /// Expects at least 16 boolean entries; any entries beyond the 16th are ignored.
    /// </summary>
    private void FillFromJsonData(JsonData jsonData)
    {
        for (int i = 0; i < NumLevels; i++)
        {
            available[i] = (bool)jsonData[i];
        }
    }

    public VISA_LevelAvailable(JsonData jsonData)
    {
        available = new bool[NumLevels];
        FillFromJsonData(jsonData);
    }

    /// <summary>
    /// Parses the string with LitJson, then fills the flags the same way as the JsonData
    /// constructor.
    /// </summary>
    public VISA_LevelAvailable(string jsonStr)
    {
        available = new bool[NumLevels];
        var jsonData = JsonMapper.ToObject(jsonStr);
        FillFromJsonData(jsonData);
    }
}
