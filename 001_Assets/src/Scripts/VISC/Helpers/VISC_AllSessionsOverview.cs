/*
 * Turns the server's screening overview into a dictionary from each screening to its finished
 * sessions. Each array element becomes a VISC_SessionOverview, and elements that parse to unused
 * are skipped. Sessions compare by end time. The lists are sorted only when clientMustSort is set;
 * otherwise they keep the order they arrived in. AtLeastOneScreeningPending takes the last element
 * of each list as the latest session.
 */
using System;
using System.Collections.Generic;
using LitJson;

// One finished screening of the patient, from "api/screening/getVISCSessionsOverview":
// Results: [{"Screening":"WordPairs1","ResultID":"..","StartDT":"..","EndDT":".."}]
public class VISC_SessionOverview : IComparable<VISC_SessionOverview>
{
    public VISCConst.VISCScreenings Screening { get; private set; }
    public HA_DataID ResultID { get; private set; }
    public DateTime StartDT { get; private set; }
    public DateTime EndDT { get; private set; }

    public VISC_SessionOverview(JsonData json)
    {
        Screening = ObdaRo.JSON.GetEnumVal<VISCConst.VISCScreenings>(json, "Screening", VISCConst.VISCScreenings.unused);
        // Missing keys give an unset ID, a start of DateTime.MinValue, and an end equal to the
        // start, so a session without an end sorts by its start.
        ResultID = json.Keys.Contains("ResultID") ? new HA_DataID(json, "ResultID") : new HA_DataID();
        StartDT = json.Keys.Contains("StartDT") ? ObdaRo.JSON.GetDateTime(json, "StartDT") : DateTime.MinValue;
        EndDT = json.Keys.Contains("EndDT") ? ObdaRo.JSON.GetDateTime(json, "EndDT") : StartDT;
    }

    /// <summary>
    /// Ascending by EndDT, so sorted lists run from oldest to newest.
    /// </summary>
    public int CompareTo(VISC_SessionOverview other) { return EndDT.CompareTo(other.EndDT); }
}

// The patient's screening results per screening, oldest first.
public class VISC_AllSessionsOverview : Dictionary<VISCConst.VISCScreenings, List<VISC_SessionOverview>>
{
    public List<string> NormNames { get; private set; }

    public VISC_AllSessionsOverview(JsonData results, JsonData normNames, bool clientMustSort)
    {
        NormNames = new List<string>();
        // Norm names are read only from an array, and each element is cast to string.
        if (normNames != null && normNames.IsArray)
            for (int i = 0; i < normNames.Count; i++)
                NormNames.Add((string)normNames[i]);
        // Without a results array the dictionary stays empty, but the norm names are kept.
        if (results == null || !results.IsArray)
            return;
        for (int i = 0; i < results.Count; i++)
        {
            var s = new VISC_SessionOverview(results[i]);
            if (s.Screening == VISCConst.VISCScreenings.unused)
                continue;
            if (!ContainsKey(s.Screening))
                Add(s.Screening, new List<VISC_SessionOverview>());
            this[s.Screening].Add(s);
        }
        if (clientMustSort)
            foreach (var list in Values)
                list.Sort();
    }

    /// <summary>
    /// This uses the indexer, so a screening with no entry throws KeyNotFoundException; callers
    /// check ContainsKey first.
    /// </summary>
    public List<VISC_SessionOverview> Get(VISCConst.VISCScreenings screening) { return this[screening]; }

    // true if on that day at least one patient screening may be done (none of it within the repeat interval)
    public bool AtLeastOneScreeningPending(DateTime day)
    {
        for (int i = 0; i < VISCConst.NUM_SCREENINGS_PAT; i++)
        {
            var screening = (VISCConst.VISCScreenings)i;
            // A patient screening that was never done counts as pending straight away.
            if (!ContainsKey(screening) || this[screening].Count == 0)
                return true;
            var last = this[screening][this[screening].Count - 1].EndDT;
            // Only calendar dates are compared: ending at 23:59 on the 1st and asking about the
            // 8th counts 7 whole days, whatever the time of day.
            if ((day.Date - last.Date).TotalDays >= VISCConst.SCREENING_REPEAT_DAYS)
                return true;
        }
        return false;
    }
}
