/*
 * Collects the session overviews of one day. The constructor drops the time of day, and GetSubset
 * returns a new list of the entries whose TrainModule matches, in the order they were added.
 */
using System;
using System.Collections.Generic;

// The sessions of one calendar day, as FillCalendar groups them.
public class Calendar_Result
{
    public DateTime resultDay;
    private readonly List<Session_Result_Overview> results = new List<Session_Result_Overview>();

    public Calendar_Result(DateTime day)
    {
        resultDay = day.Date;
    }

    public void AddResult(Session_Result_Overview result)
    {
        results.Add(result);
    }

    public List<Session_Result_Overview> GetSubset(GlobalConst.HA_TrainModule module)
    {
        return results.FindAll(r => r.TrainModule == module);
    }
}
