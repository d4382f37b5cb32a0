/*
 * Holds a list of patients that stays unique by patientID when filled through AddOrReplaceByID.
 */
using System.Collections.Generic;
using UnityEngine;



public class HA_Patient_Container  {

    public void AddOrReplaceByID(HA_Patient p)
    {
        if (p == null)
        {
            return;
        }
        // Drops every earlier entry with the same ID, so the new patient replaces it at the end of
        // the list.
        hA_Patients.RemoveAll((HA_Patient patInList) => p.patientID == patInList.patientID);
        hA_Patients.Add(p);
    }

    public void Clear()
    {
        hA_Patients.Clear();
    }
    public int Count { get => hA_Patients.Count; }

    public List<HA_Patient> hA_Patients = new List<HA_Patient>();
}
