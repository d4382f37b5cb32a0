/*
 * Holds which VISC screenings a patient should run, as a string of digit characters, each digit
 * one screening index. The default lists every index from 0 to NUM_SCREENINGS_PAT - 1. The JSON
 * constructor starts from that default and replaces it with the stored string when one is present.
 * ScreeningsToUseList turns the string back into enum values in string order. The two
 * CloneAndChange overloads build the string from text or from one flag per index.
 */
using System.Collections.Generic;
using System.Text;
using LitJson;

// VISC settings: which screenings to run, as the string of their VISCScreenings indices ("0123456").
public class HA_VISC_Param : TrainingParamBase<HA_VISC_Param, int>
{
    public string ScreeningsToUse { get; private set; }

    public HA_VISC_Param(HA_Patient aPatient) : base(aPatient, 0)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < VISCConst.NUM_SCREENINGS_PAT; i++)
            sb.Append(i);
        ScreeningsToUse = sb.ToString();
    }

    public HA_VISC_Param(JsonData json, HA_Patient aPatient) : this(aPatient)
    {
        ReadCommon(json);
        ScreeningsToUse = ReadString(json, "ScreeningsToUse", ScreeningsToUse);
    }

    public List<VISCConst.VISCScreenings> ScreeningsToUseList
    {
        get
        {
            var list = new List<VISCConst.VISCScreenings>();
            foreach (char c in ScreeningsToUse)
                if (char.IsDigit(c))
                    list.Add((VISCConst.VISCScreenings)(c - '0'));
            return list;
        }
    }

    public HA_VISC_Param CloneAndChangeScreeningsToUse(string screenings)
    {
        // Null is treated as the empty string, which selects no screening.
        screenings = screenings ?? "";
        return screenings == ScreeningsToUse ? this : CloneWith(p => p.ScreeningsToUse = screenings);
    }

    public HA_VISC_Param CloneAndChangeScreeningsToUse(bool[] useScreening)
    {
        var sb = new StringBuilder();
        // Index i is appended when flag i is set: {true, false, true} gives "02".
        for (int i = 0; i < useScreening.Length; i++)
            if (useScreening[i])
                sb.Append(i);
        return CloneAndChangeScreeningsToUse(sb.ToString());
    }

    static HA_VISC_Param()
    {
        JsonMapper.RegisterExporter<HA_VISC_Param>((p, w) =>
        {
            w.WriteObjectStart();
            // The exporter writes only the ID and the screening string.
            w.WritePropertyName("ParamID"); w.Write(p.ParamID.ToJsonValue());
            w.WritePropertyName("ScreeningsToUse"); w.Write(p.ScreeningsToUse);
            w.WriteObjectEnd();
        });
    }
}

public class HA_VISC_Param_Factory : TrainingParamFactory<HA_VISC_Param, int>
{
    public HA_VISC_Param BuildForPatient(HA_Patient patient, int unused) { return new HA_VISC_Param(patient); }
    public HA_VISC_Param BuildForPatientFromJSON(HA_Patient patient, int unused, JsonData json) { return new HA_VISC_Param(json, patient); }
}
