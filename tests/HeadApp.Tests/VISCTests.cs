using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

// VISC: the click training and a screening (working memory) run to its end; a second start the same day is refused.
public class VISCTests
{
    static void Choose(Session s, params int[] screenings)
    {
        s.Do("scene VISCSelectScreeningScene VISC");
        s.Do("select therapyReasonDropdown 1");
        s.Do("click continueButton");
        for (int i = 0; i < 9; i++)
            if (s.Show().Contains("screeningToggle" + i + " [toggle on]") != screenings.Contains(i)) s.Do("click screeningToggle" + i);
    }

    // the digits to tap in this round, smallest first, from the game's working memory task
    static List<int> Digits()
    {
        var wm = UnityEngine.Object.FindObjectOfType<VISCWorkingMemoryScript>();
        return new List<int>((List<int>)typeof(VISCWorkingMemoryScript).GetField("numbers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wm));
    }

    static void Tap(Session s, IEnumerable<int> digits)
    {
        foreach (int d in digits) { Thread.Sleep(200); s.Do("click wmGrid/" + d); }
    }

    // click training, then working memory: one round right, two wrong end the test; the result is saved and the test is refused again the same day
    [Fact]
    public void ClickTrainingThenWorkingMemoryToItsEndIsSavedAndRefusedTheSameDay()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            Choose(s, 3);
            Assert.Contains("screeningToggle3 [toggle on]", s.Show());
            s.Do("click continueButton");
            s.Do("click yesButton");
            for (int i = 0; i < 15; i++) s.Do(i % 2 == 0 ? "click leftTrainButton" : "click rightTrainButton");
            Assert.Contains("Well done!", s.Show());
            s.Do("click continueButton");
            s.Do("click continueButton");
            Assert.StartsWith("scene VISCScreeningScene", s.Show());
            Assert.Contains("Working memory", s.Last);
            s.Do("click continueButton");
            s.Do("click continueButton");
            s.Do("wait 12");
            Assert.Contains("wmNumberCounterText \"2 digits to go\"", s.Show());
            var digits = Digits();
            Tap(s, digits);
            s.Do("wait 15");
            Assert.Contains("wmNumberCounterText \"3 digits to go\"", s.Show());
            for (int round = 0; round < 2; round++)
            {
                digits = Digits();
                digits.Reverse();
                Tap(s, digits);
                s.Do("wait 15");
            }
            Assert.Contains("taskFinishedPanel", s.Show());
            var saved = (Newtonsoft.Json.Linq.JArray)SessionsOnServer.Post("api/screening/getVISCSessionsOverview")["Results"];
            Assert.Single(saved);
            Assert.Equal("WorkingMemory", (string)saved[0]["Screening"]);
            Assert.Equal(new[] { 2, 3, 3 }, saved[0]["ResultPayload"]["NumberCounts"].Select(x => (int)x));
            Assert.Equal(new[] { 0, 2, 2 }, saved[0]["ResultPayload"]["ErrorCounts"].Select(x => (int)x));

            s.Do("click continueButton");
            Assert.StartsWith("scene ShowScreeningResultsScene", s.Show());
            s.Do("scene ModuleChoiceScene");
            s.Do("wait 2");
            s.Do("scene VISCSelectScreeningScene VISC");
            string screen = s.Show();
            Assert.Contains("screeningToggle3 [toggle off (disabled)]", screen);
            Assert.Contains("screening3/duration \"possible again from", screen);
            Assert.Contains("screeningToggle5 [toggle on]", screen);
        }
    }
}
