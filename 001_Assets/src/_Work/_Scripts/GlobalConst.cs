using System;
using System.Collections.Generic;
using SimpleJSON;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using UnityEngine.Events;


/// <summary>
/// Structure that holds the end datetime of a module group license.
/// Holds additional info for the license like multiple purchases or licence sharing.
/// </summary>
public struct HA_ModuleGroupLicense
{
    /// <summary>
    /// Gets if the license is considered permanent.
    /// </summary>
    public bool HasPermanentLicense()
    {
        return End.Year >= 2100;
    }

    /// <summary>
    /// Gets if the user license is highly likely up for another purchase.
    /// </summary>
    public bool UserCanSubscribeToGroup()
    {
        return (End < DateTime.Now /*The license expired */) || DoShowSubscriptionEndWarning;
    }

    public DateTime End;

    /// <summary>
    /// If true while <see cref="End"/> is set, the user has subscribed only once and the group's license ends on <see cref="End"/>.
    /// </summary>
    public bool DoShowSubscriptionEndWarning;

    public HA_ModuleGroupLicense(DateTime _End, bool _DoShowSubscriptionEndWarning)
    {
        this.End = _End;
        this.DoShowSubscriptionEndWarning = _DoShowSubscriptionEndWarning;
    }
}

public class AccessibleModulesSet
{
    /// <summary>
    /// The internal container
    /// </summary>
    private string moduleListInStr;

    public AccessibleModulesSet()
    {
        this.moduleListInStr = "";
    }

    /// <summary>
    /// Copy constructor for the moduel set
    /// </summary>
    public AccessibleModulesSet(AccessibleModulesSet other)
    {
        this.moduleListInStr = other.moduleListInStr;
    }

    public override string ToString()
    {
        return this.moduleListInStr;
    }

    public string ToJsonVal()
    {
        return this.moduleListInStr;
    }

    public bool Add(GlobalConst.HA_TrainModule aModule)
    {
        if (String.IsNullOrEmpty(this.moduleListInStr))
            return false;

        string toAdd = aModule.ToString();

        if (this.moduleListInStr.IndexOf(toAdd) == -1)
        {
            this.moduleListInStr += (toAdd + ";");
            return true;
        }
        return false;
    }

    public bool Sub(GlobalConst.HA_TrainModule aModule)
    {
        if (String.IsNullOrEmpty(this.moduleListInStr))
        {
            foreach (GlobalConst.HA_TrainModule mod in Enum.GetValues(typeof(GlobalConst.HA_TrainModule)))
            {
                if (mod != GlobalConst.HA_TrainModule.Unknown)
                    this.moduleListInStr += (mod.ToString() + ";");
            }
        }

        string toSub = aModule.ToString();

        int index = this.moduleListInStr.IndexOf(toSub);
        if (index > -1)
        {
            this.moduleListInStr = this.moduleListInStr.Remove(index, (toSub.Length + 1));
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns wether the user is able to access this module as part of the subset.
    /// </summary>
    public bool ModuleIsAccessible(GlobalConst.HA_TrainModule aModule)
    {
        // If empty, all modules are accessible.
        if (String.IsNullOrEmpty(this.moduleListInStr))
            return true;

        string toCheck = aModule.ToString();
        return this.moduleListInStr.IndexOf(toCheck) > -1;
    }

    public bool AllModulesAreAccessible()
    {
        // If empty, all modules are accessible.
        if (String.IsNullOrEmpty(this.moduleListInStr))
            return true;

        foreach (GlobalConst.HA_TrainModule moduleToCheck in Enum.GetValues(typeof(GlobalConst.HA_TrainModule)))
        {
            if (moduleToCheck == GlobalConst.HA_TrainModule.Unknown)
            {
                continue;
            }

            if (!ModuleIsAccessible(moduleToCheck))
            {
                return false;
            }
        }

        return true;
    }

    public void MarkAllModulesAccessible()
    {
        // An empty list means all modules are accessible.
        this.moduleListInStr = "";
    }

    public static AccessibleModulesSet FromJsonVal(JsonData json)
    {
        AccessibleModulesSet tmpSet = new AccessibleModulesSet();
        tmpSet.moduleListInStr = ObdaRo.JSON.GetStringOrDefault(json, "AccessibleModules", string.Empty);
        return tmpSet;
    }

    #region === AccessibleModulesSet.Comparison ===

    public override bool Equals(object obj)
    {
        if (obj == null || GetType() != obj.GetType())
        {
            return false;
        }

        AccessibleModulesSet other = (AccessibleModulesSet)obj;
        return this.moduleListInStr == other.moduleListInStr;
    }

    public bool Equals(AccessibleModulesSet other)
    {
        if (((object)other) == null)
        {
            return false;
        }
        return this.moduleListInStr == other.moduleListInStr;
    }

    public static bool operator ==(AccessibleModulesSet x, AccessibleModulesSet y)
    {
        if (((object)x) == null && ((object)y) == null)
            return true;
        if (((object)x) == null || ((object)y) == null)
            return false;
        return x.moduleListInStr == y.moduleListInStr;
    }

    public static bool operator !=(AccessibleModulesSet x, AccessibleModulesSet y)
    {
        if (((object)x) == null && ((object)y) == null)
            return false;
        if (((object)x) == null || ((object)y) == null)
            return true;
        return x.moduleListInStr != y.moduleListInStr;
    }

    #endregion ~ AccessibleModulesSet.Comparison 
}
