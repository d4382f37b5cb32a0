/*
 * Tracks which VIME levels are unlocked, as a fixed-size array of VIMEConst.NUM_RESULT_LEVELS
 * slots. Level 0 starts open. JSON entries fill the first slots in order; extra entries are
 * dropped and missing ones keep the default.
 */
using LitJson;

// Which VIME levels the patient has unlocked ("LevelAvailable" of the continue data); level 0 always is.
public class VIME_LevelAvailable
{
    readonly bool[] available = new bool[VIMEConst.NUM_RESULT_LEVELS];

    public VIME_LevelAvailable()
    {
        if (available.Length > 0)
            available[0] = true;
    }

    public VIME_LevelAvailable(JsonData json) : this()
    {
        for (int i = 0; json != null && i < json.Count && i < available.Length; i++)
            available[i] = (bool)json[i];
    }

    public bool this[int level]
    {
        // An out-of-range level reads as closed, and writing it does nothing, so callers may pass
        // level + 1 past the end.
        get { return level >= 0 && level < available.Length && available[level]; }
        set { if (level >= 0 && level < available.Length) available[level] = value; }
    }


    /// <summary>
    /// Copies every slot from other and returns whether any of them differed.
    /// </summary>
    public bool SetAllValues(VIME_LevelAvailable other)
    {
        bool changed = false;
        for (int i = 0; i < available.Length; i++)
            if (available[i] != other[i])
            {
                available[i] = other[i];
                changed = true;
            }
        return changed;
    }

    public void ToJson(JsonWriter writer)
    {
        writer.WriteArrayStart();
        foreach (bool b in available)
            writer.Write(b);
        writer.WriteArrayEnd();
    }
}
