using System;
using Xunit;

// ModuleChoiceScene: the module grid and its licence check, the therapy plan, logout.
public class ModuleMenuTests
{
    // the menu shows the module buttons; an unlicensed module is refused and the subscriptions manager offered
    [Fact]
    public void MenuShowsModulesAndRefusesAnUnlicensedOne()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 2");
            // a patient with no screening is asked for one first, and not again once that is switched off
            Assert.Contains("Message Text \"Would you like to start with a short screening?", s.Show());
            s.Do("click Checkbox Panel/Toggle");
            s.Do("click Button Panel 1/Button 1");
            string menu = s.Show();
            Assert.StartsWith("scene ModuleChoiceScene", menu);
            Assert.Contains("headlineText \"Paul Patient (1950), ID ", menu);
            foreach (var m in new[] { "VISE/VISE [button] \"Visual search\\n<size=20>VISE</size> | not licensed\"", "ALER/ALER [button] \"Alertness", "MEMO/MEMO [button] \"Memo" })
                Assert.Contains(m, menu);

            s.Do("click VISE");
            s.Do("wait 1");
            Assert.Contains("Message Text \"This module group is not licensed. Please buy a licence in the subscriptions manager.\"", s.Show());
            Assert.DoesNotContain("VISEStartupScene", s.Last);
            s.Do("click Message Panel Button");
            s.Do("wait 2");
            Assert.StartsWith("scene SubscriptionsManagerScene", s.Show());
            s.Do("scene ModuleChoiceScene");
            s.Do("wait 2");
            Assert.DoesNotContain("short screening", s.Show());
        }
    }

    // a plan entry trained before is still trained, with its duration, when the plan is saved and read back
    [Fact]
    public void ATrainedPlanEntryKeepsItsTimesWhenSaved()
    {
        var day = new TherapyPlanData.TherapyPlanDayEntry(DateTime.Today);
        var start = DateTime.Today.AddHours(9);
        day.AddTherapyPlanEntry(new TherapyPlanData.TherapyPlanEntry(GlobalConst.HA_TrainModule.VISE, 20, -2, null, 0, 1f, start, start.AddMinutes(20)));
        var plan = new TherapyPlanData();
        plan.therapyPlanDays.Add(day);
        var entry = new TherapyPlanData(LitJson.JsonMapper.ToObject(LitJson.JsonMapper.ToJson(plan)), new HA_Patient(), null).therapyPlanDays[0].GetTherapyPlanEntry(0);
        Assert.True(entry.Executed);
        Assert.Equal(20, entry.ExecutedTrainDuration);
    }

    // a plan with two modules on two days is saved, read back after logout and login again
    [Fact]
    public void TherapyPlanIsSavedAndReadBackAfterLoggingInAgain()
    {
        var day1 = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1).AddDays(1);
        string d1 = "Day " + day1.ToString("yyyy-MM-dd"), d2 = "Day " + day1.AddDays(1).ToString("yyyy-MM-dd");
        string email;
        using (var s = LoginTests.LoggedInTherapist(out email))
        {
            PatientScreensTests.NewPatient(s, "Paul Patient", "1950");
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 2");
            s.Do("click Button Panel 1/Button 1");  // no screening now
            s.Do("click OnTherapyPlanButtonClicked");
            s.Do("wait 2");
            Assert.Contains("headlineText \"Therapy plan of Paul Patient", s.Show());
            s.Do("click plusOneMonthButton");
            s.Do("drag VISE;20 " + d1);
            s.Do("drag ALER;20 " + d2);
            Assert.Contains(d1 + "/0/Module Image [image VISE]", s.Show());
            // the entry's setup: one level choice at a time
            s.Do("click " + d1 + "/0");
            s.Do("click patChoiceLevelToggle");
            Assert.Contains("continueLevelToggle [toggle off]", s.Show());
            s.Do("click OnTherapyPlanButtonClicked");
            s.Do("wait 2");

            s.Do("click OnBackButtonClicked");
            s.Do("wait 2");
            s.Do("key Escape");
            s.Do("wait 2");
            Assert.StartsWith("scene LoginScene", s.Show());
        }
        using (var s = new Session())
        {
            LoginTests.ChooseServerAndVersion(s);
            LoginTests.LogIn(s, email, "secret12");
            s.Do("wait 2");
            s.Do("click Patient Paul Patient");
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 2");
            s.Do("click Button Panel 1/Button 1");  // no screening now
            s.Do("click OnTherapyPlanButtonClicked");
            s.Do("wait 2");
            s.Do("click plusOneMonthButton");
            string plan = s.Show();
            Assert.Contains(d1 + "/0/Module Image [image VISE]", plan);
            Assert.Contains(d2 + "/0/Module Image [image ALER]", plan);
            Assert.DoesNotContain("/1/Module Image", plan);
        }
    }
}
