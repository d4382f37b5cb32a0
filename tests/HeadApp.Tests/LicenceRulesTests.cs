/*
 * Reads therapist users from JSON shaped as the server sends it and checks CheckLicenseState for a
 * group in several cases: no licence at all, a licence still valid, one that ended yesterday, a
 * group never listed, one ending in three days and one ending far ahead. Each case builds its own
 * user, so no licence state passes from one assertion to the next.
 */
using System;
using LitJson;
using Xunit;
using static GlobalConst;

// The licence rules the module start rests on (ModuleChoiceSceneScript.TrainingIsLicensed), on users read as the server sends them.
public class LicenceRulesTests
{
    static HA_User Therapist(string licences)
    {
        var user = new HA_User(HA_UserKind.ukTherapist);
        // The licences string is pasted in as the array body, so an empty string gives an empty
        // ModuleGroupLicenses array.
        user.LoadFromJSON(JsonMapper.ToObject("{\"UserID\":\"u1\",\"UserKind\":\"ukTherapist\",\"ModuleGroupLicenses\":[" + licences + "]}"), new HA_Patient(), false);
        return user;
    }

    /// <summary>
    /// The group goes in by its enum name and the end date in round-trip format, so date and time
    /// survive the parse.
    /// </summary>
    static string Licence(HA_ModuleGroups group, DateTime end) { return "{\"Group\":\"" + group + "\",\"End\":\"" + end.ToString("o") + "\"}"; }

    [Fact]
    public void OnlyALicensedGroupThatHasNotRunOutOpens()
    {
        // With no licence at all the answer is lsTotalIsRunout, not lsGroupNotLicensed.
        Assert.Equal(HA_LicenseState.lsTotalIsRunout, Therapist("").CheckLicenseState(HA_ModuleGroups.Attention, null));

        var user = Therapist(Licence(HA_ModuleGroups.Attention, DateTime.Now.AddDays(100)) + "," + Licence(HA_ModuleGroups.Aphasia, DateTime.Now.AddDays(-1)));
        Assert.Equal(HA_LicenseState.lsLicenseOK, user.CheckLicenseState(HA_ModuleGroups.Attention, null));
        // An ended licence gives the same state as a group that is never listed.
        Assert.Equal(HA_LicenseState.lsGroupNotLicensed, user.CheckLicenseState(HA_ModuleGroups.Aphasia, null));
        Assert.Equal(HA_LicenseState.lsGroupNotLicensed, user.CheckLicenseState(HA_ModuleGroups.NeuroVitalis, null));

        Assert.Equal(HA_LicenseState.lsTotalRunoutSoon, Therapist(Licence(HA_ModuleGroups.Attention, DateTime.Now.AddDays(3))).CheckLicenseState(HA_ModuleGroups.Attention, null));
        Assert.Equal(HA_LicenseState.lsLicenseOK, Therapist(Licence(HA_ModuleGroups.Attention, new DateTime(2100, 1, 1))).CheckLicenseState(HA_ModuleGroups.Attention, null));
    }
}
