/*
 * Drives the app through a Session of text commands ("click", "wait", "scene", "type") and asserts
 * on the screen text that Show returns. PutSession writes finished sessions straight to the server
 * for the patient chosen at that moment, bypassing the game. Each test then reaches the module
 * menu with ToMenu and opens one screen from it. TherapistWithPatient starts each test logged in
 * with Paul Patient (1950) chosen.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

// ShowResultsScene, HighScoreScene, ThemeChoiceScene and LERNStrategyScene, reached from the module menu.
public class ResultsTests
{
    // a finished session of the chosen patient, put on the server through its own endpoint
    static void PutSession(string module, int points, DateTime start)
    {
        // Z is a literal in this format, so the DateTime is written as passed, with milliseconds
        // and no conversion to UTC.
        string f = "yyyy-MM-ddTHH:mm:ss.fffZ";
        // The module is spliced into the endpoint, e.g. "VISE" gives api/startNewVISESession. Each
        // session lasts 20 minutes and has 8 of 10 tasks right, which later shows as 80%.
        SessionsOnServer.Post("api/startNew" + module + "Session", new JObject
        {
            ["AdditionalSessionGamePoints"] = 0,
            ["Result"] = new JObject { ["GamePoints"] = points, ["StartDT"] = start.ToString(f), ["EndDT"] = start.AddMinutes(20).ToString(f), ["NumSolvedTasks"] = 10, ["NumCorrectSolvedTasks"] = 8 },
        });
    }

    /// <summary>
    /// Used from the patient data screen; the wait gives the next scene time to load before the
    /// next Show.
    /// </summary>
    static void ToMenu(Session s)
    {
        s.Do("click OnContinueButtonClicked");
        s.Do("wait 2");
    }

    // the results screen shows the module's sessions with their dates and points, and their share of right answers
    [Fact]
    public void ResultsShowTheSessionsOfAModule()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            ToMenu(s);
            // With no session yet, the menu has no results button.
            Assert.DoesNotContain("resultsButton", s.Show());
            DateTime d1 = DateTime.Today.AddDays(-3).AddHours(12), d2 = d1.AddDays(1);
            PutSession("VISE", 130, d1);
            PutSession("VISE", 150, d2);
            // The menu is reached again through the patient data screen after the two posts,
            // before the results button is clicked.
            s.Do("click OnPatientDataButtonClicked");
            s.Do("wait 2");
            ToMenu(s);
            s.Do("click OnResultButtonClicked");
            s.Do("wait 2");
            Assert.StartsWith("scene ShowResultsScene", s.Show());
            Assert.Contains("currentUserText \"Results of Paul Patient (1950)", s.Last);
            s.Do("click Points Button");
            string screen = s.Show();
            // Bar labels use month/day without leading zeros, one bar per session in date order,
            // e.g. 5/7 for the seventh of May.
            Assert.Contains("graph/Bar Labels/Bar 1 \"" + d1.Month + "/" + d1.Day + ": Points: 130\"", screen);
            Assert.Contains("graph/Bar Labels/Bar 2 \"" + d2.Month + "/" + d2.Day + ": Points: 150\"", screen);
            Assert.DoesNotContain("Bar 3", screen);
            s.Do("click Correct Button");
            // 8 correct of 10 solved gives 80%.
            Assert.Contains("graph/Bar Labels/Bar 1 \"" + d1.Month + "/" + d1.Day + ": Correct: 80%\"", s.Show());
        }
    }

    // the high score lists the patient's best points among the others' (each once, with his best), in order; the patient list tells when a patient last trained
    [Fact]
    public void HighScoreListsThePatientAmongTheOthers()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            // Paul's best, posted before the second patient exists; creating that patient brings
            // back the patient list, where Paul's entry shows his last training.
            PutSession("VISE", 99150, DateTime.UtcNow.AddDays(-2));
            PatientScreensTests.NewPatient(s, "Eva Other", "1961");
            Assert.Contains("PatientListItem(Clone) [button] \"Paul Patient (1950), last training ", s.Show());
            // These two go to whichever patient is chosen now; the asserts below expect 99140
            // under a name other than Paul's and no 99130 at all.
            PutSession("VISE", 99140, DateTime.UtcNow.AddDays(-1));
            PutSession("VISE", 99130, DateTime.UtcNow.AddHours(-20));
            s.Do("click Patient Paul Patient");
            ToMenu(s);
            s.Do("click OnHighscoreButtonClicked");
            s.Do("wait 2");
            string screen = s.Show();
            Assert.StartsWith("scene HighScoreScene", screen);
            Assert.Contains("headlineText \"High score\\n<size=75%>Visual search</size>\"", screen);
            // 21 is the length of "HighScoreLine(Clone)/", so each kept line starts at the child's
            // name. Each entry yields place, name and points lines in that order, so lines[other -
            // 1] is the name of the 99140 entry.
            var lines = screen.Split('\n').Where(l => l.Contains("HighScoreLine(Clone)/")).Select(l => l.Substring(l.IndexOf("HighScoreLine(Clone)/") + 21)).ToList();
            Assert.Equal(new[] { "Place Text \"Place 1\"", "Name Text \"Paul Patient\"", "Points Text \"99150 points\"" }, lines.Take(3));
            Assert.Single(lines, l => l == "Points Text \"99150 points\"");
            int other = lines.IndexOf("Points Text \"99140 points\"");
            Assert.True(other > 2, screen);
            Assert.DoesNotContain("Paul Patient", lines[other - 1]);
            Assert.DoesNotContain("Points Text \"99130 points\"", lines);
        }
    }

    // ticked themes can be taken off down to the script's minimum of five; the choice is kept on the patient
    [Fact]
    public void ThemeChoiceKeepsAtLeastFiveThemes()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            ToMenu(s);
            s.Do("click OnThemeChoiceButtonClicked");
            s.Do("wait 2");
            Assert.Contains("themeButtonsPanel/0 [button] \"Animals\" [image 00 Animals] [image Theme Check On]", s.Show());
            // Clicks 0 to 9 untick; themes 10 to 14 are then the last five, so the click on 10 is
            // refused and it stays on.
            for (int i = 0; i < 11; i++) s.Do("click themeButtonsPanel/" + i);
            string screen = s.Show();
            Assert.Contains("themeButtonsPanel/9 [button] \"Work\" [image 09 Work] [image Theme Check Off]", screen);
            Assert.Contains("themeButtonsPanel/10 [button] \"Family\" [image 10 Family] [image Theme Check On]", screen);
            // Ticks Animals again, leaving six themes: 0 and 10 to 14.
            s.Do("click themeButtonsPanel/0");
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 2");
            Assert.StartsWith("scene ModuleChoiceScene", s.Show());
            var patient = UserDataSaver.instance.choosenUser.patient;
            // GetThemeChoice serves as the predicate over theme indices 0 to 14.
            Assert.Equal(new[] { 0, 10, 11, 12, 13, 14 }, Enumerable.Range(0, 15).Where(patient.GetThemeChoice).ToArray());
            s.Do("click OnThemeChoiceButtonClicked");
            s.Do("wait 2");
            Assert.Contains("themeButtonsPanel/5 [button] \"Music\" [image 05 Music] [image Theme Check Off]", s.Show());
            Assert.Contains("themeButtonsPanel/0 [button] \"Animals\" [image 00 Animals] [image Theme Check On]", s.Last);
        }
    }

    // the strategy pages turn forward and back; choosing STEPS opens its first page
    [Fact]
    public void StrategyPagesTurn()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            // The first nextPageButton click reaches page 0, so the scene opens on something
            // before it.
            s.Do("scene LERNStrategyScene LERN");
            s.Do("click nextPageButton");
            Assert.Contains("Page 0/Page Text \"Learning strategies, page 0\"", s.Show());
            s.Do("click nextPageButton");
            Assert.Contains("Page 1/Page Text \"Choose a strategy\"", s.Show());
            // The choice page has no next button, so only a strategy button leads on.
            Assert.DoesNotContain("nextPageButton", s.Last);
            s.Do("click Steps Button");
            Assert.Contains("Page 2/Page Text \"STEPS, page 2\"", s.Show());
            s.Do("click nextPageButton");
            Assert.Contains("Page 3/Page Text \"STEPS, page 3\"", s.Show());
            // Turning a page hides the one before it.
            Assert.DoesNotContain("Page 2/Page Text", s.Last);
            s.Do("click prevPageButton");
            Assert.Contains("Page 2/Page Text \"STEPS, page 2\"", s.Show());
        }
    }
}
