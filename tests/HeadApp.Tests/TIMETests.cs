using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Xunit;

// TIME: anticipation (stop a countdown), clock (read and set the time) and calendar questions, points, stars and the saved session.
public class TIMETests
{
    static TIME_QandA Task()
    {
        var script = UnityEngine.Object.FindObjectOfType<TIMETrainingSceneScript>();
        // The right answer is read from the private QandA field; a renamed field breaks this.
        return (TIME_QandA)typeof(TIMETrainingSceneScript).GetField("QandA", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(script);
    }

    static void Open(Session s, string area, int level, bool fiveStarsALevel = false)
    {
        s.Do("scene TIMEStartupScene TIME");
        s.Do("wait 2");
        // Slider value 1 sets five stars a level, as the parameter says.
        if (fiveStarsALevel) s.Do("select numStarsSlider 1");
        s.Do("click " + area + " Button");
        s.Do("click Message Panel Button");
        s.Do("click Level " + level);
        s.Do("wait 2");
    }

    static void Answer(Session s, bool right)
    {
        var task = Task();
        // The wrong answer is the next one, wrapping round: with 4 answers and the right one at 3,
        // answer 0 is picked.
        int i = right ? task.correctAnswerIndex : (task.correctAnswerIndex + 1) % task.answers.Count;
        // Answer buttons are numbered from 1.
        s.Do("click Answer " + (i + 1) + "/Answer Button");
        s.Do("wait 1");
    }

    // the clock's hands set one minute off, then finished
    static void SetHandsWrong(Session s)
    {
        var target = Task().hourMinute;
        var hands = UnityEngine.Object.FindObjectOfType<AnalogClockScript>();
        // This moves one minute away from the target. When the hands are one minute behind, plus
        // would make them right, so minus is used (target 3:15, hands 3:14, giving 3:13).
        s.Do(target.Hour % 12 == hands.hour % 12 && target.Minute == hands.minute + 1 ? "click minusMinuteButton" : "click plusMinuteButton");
        s.Do("click finishedButton");
        s.Do("wait 1");
    }

    // the start screen's Resume, then the task
    static string Resume(Session s)
    {
        s.Do("scene TIMEStartupScene TIME");
        s.Do("wait 2");
        s.Do("click Resume Button");
        s.Do("wait 2");
        return s.Show();
    }

    // leaving saves the session with the points the screen showed; the next start offers Resume
    static void LeaveAndCheckSaved(Session s)
    {
        // The score is read before leaving, as the level screen no longer shows it.
        string score = System.Text.RegularExpressions.Regex.Match(s.Show(), "scoreText \"(\\d+)\"").Groups[1].Value;
        s.Do("click gameBackButton");
        s.Do("wait 2");
        Assert.StartsWith("scene TIMESelectLevelScene", s.Show());
        var sessions = SessionsOnServer.Overview("TIME");
        Assert.Single(sessions);
        Assert.Equal(score, (string)sessions[0]["GamePoints"]);
        s.Do("scene TIMEStartupScene TIME");
        s.Do("wait 2");
        Assert.Contains("Resume Button [button] \"Continue where you stopped\"", s.Show());
    }

    // one countdown: after a level message its continue, then started by its button (the level's first task) or by the task's continue, stopped at 0 (right) or at once (wrong)
    static void Countdown(Session s, bool right)
    {
        if (s.Show().Contains("Message Panel Button")) s.Do("click Message Panel Button");
        var clock = Stopwatch.StartNew();
        s.Do(s.Show().Contains("countdownStartButton") ? "click countdownStartButton" : "click gameContinueButton");
        // This relies on the 3-second countdown set in the test; sleeping to 3500 ms after the
        // start, less the time already spent, stops it at 0.
        if (right) Thread.Sleep(3500 - (int)clock.ElapsedMilliseconds);
        s.Do("click countdownStopButton");
        s.Do("wait 1");
    }

    // a locked level does not start; the countdown stopped at 0 gives a golden star and 6 points, stopped too early takes 3;
    // 3 right of 10, the last wrong at no star: the easiest level's message, its continue, then leaving saves 10 results (no empty one for the task after the message), 3 right
    [Fact]
    public void AnticipationStoppedInTimeGivesAStarAndTooEarlyTakesPoints()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene TIMEStartupScene TIME");
            s.Do("wait 2");
            // Countdown's 3500 ms assumes this 3-second setting.
            s.Do("select countdownDurationSlider 3");
            Assert.Contains("countdownDurationLabel \"Countdown: 3 seconds\"", s.Show());
            s.Do("click Anticipation Button");
            s.Do("click Message Panel Button");
            s.Do("click Level 3");
            // Level 3 is locked, so the level screen stays.
            Assert.StartsWith("scene TIMESelectLevelScene", s.Show());
            s.Do("click Level 1");
            s.Do("wait 2");
            Assert.Contains("scoreText \"100\"", s.Show());
            Assert.DoesNotContain("star golden", s.Last);

            Countdown(s, true);
            // Stopped at 0: 100 + 6 = 106.
            Assert.Contains("scoreText \"106\"", s.Show());
            Assert.Contains("star golden", s.Last);
            Countdown(s, false);
            // Stopped too early: 106 - 3 = 103.
            Assert.Contains("scoreText \"103\"", s.Show());
            // Two more right and six wrong: 103 + 12 - 18 = 97, with 3 right of 10 in all.
            foreach (bool right in new[] { true, false, true, false, false, false, false, false })
                Countdown(s, right);
            Assert.Contains("You have 97 points.", s.Show());
            Assert.Contains("You are at the easiest level.", s.Last);
            s.Do("click Message Panel Button");
            LeaveAndCheckSaved(s);
            var session = SessionsOnServer.Overview("TIME")[0];
            Assert.Equal(10, (int)session["NumResultsOfSession"]);
            // 3 right of the 10 results gives 3.0.
            Assert.Equal(3.0, (double)session["SumCorrectPercent"]);
        }
    }

    // five stars a level; level 1: the time read right gives 12 points, wrong takes 6; level 7: hands set right by drag and buttons, then wrong; leaving saves the session;
    // level 6 passed (five right), its message's continue, then leaving: Resume opens level 7, after a new login too; there a wrong answer at no star goes back to level 6, where Resume goes on after a new login
    [Fact]
    public void ClockReadAndSetRightAndWrong()
    {
        // All levels are open, so level 7 can start without passing 6.
        using (var s = LoginTests.TherapistWithPatient(1950, openAllLevels: true))
        {
            Open(s, "Clock", 1, fiveStarsALevel: true);
            Assert.Contains("Clock Face \"hands at", s.Show());
            Answer(s, true);
            // Right at level 1: 100 + 12.
            Assert.Contains("scoreText \"112\"", s.Show());
            s.Do("click gameContinueButton");
            Answer(s, false);
            // Wrong: 112 - 6.
            Assert.Contains("scoreText \"106\"", s.Show());
            s.Do("click gameBackButton");
            s.Do("wait 2");

            s.Do("click Level 7");
            s.Do("wait 2");
            var target = Task().hourMinute;
            var hands = UnityEngine.Object.FindObjectOfType<AnalogClockScript>();
            // The dial position is minute / 5, with 0 shown as 12; e.g. minute 37 is position 7,
            // then 2 plus-minute clicks.
            s.Do("drag minuteHand Dial " + (target.Minute / 5 == 0 ? 12 : target.Minute / 5));
            for (int i = 0; i < target.Minute % 5; i++) s.Do("click plusMinuteButton");
            // C# % can be negative, so 24 is added: target 2 with hands at 22 gives 4 plus-hour
            // clicks.
            int diff = ((target.Hour - hands.hour) % 24 + 24) % 24;
            for (int i = 0; i < diff; i++) s.Do("click plusHourButton");
            s.Do("click finishedButton");
            s.Do("wait 1");
            // Right at level 7 adds 24: 106 to 130.
            Assert.Contains("scoreText \"130\"", s.Show());
            Assert.Contains("finishedButton [button (disabled)] \"Correct!\"", s.Last);
            s.Do("click gameContinueButton");
            SetHandsWrong(s);
            // Wrong at level 7 takes 12: 130 to 118.
            Assert.Contains("scoreText \"118\"", s.Show());
            // the answered clock's hands no longer move, so the task cannot be answered again
            s.Do("drag minuteHand Dial " + ((Task().hourMinute.Minute / 5 + 5) % 12 + 1));
            s.Do("click finishedButton");
            s.Do("wait 1");
            Assert.Contains("scoreText \"118\"", s.Show());
            Assert.Contains("finishedButton [button (disabled)] \"Wrong", s.Last);
            LeaveAndCheckSaved(s);

            Open(s, "Clock", 6);
            for (int i = 0; i < 5; i++) { if (i > 0) s.Do("click gameContinueButton"); Answer(s, true); }
            Assert.Contains("Message Text \"You have 228 points.\\n\\nWell done! The next level begins.\"", s.Show());
            s.Do("click Message Panel Button");
            // Here the set-the-hands buttons show only at level 7, so their presence tells level 7
            // from level 6.
            Assert.Contains("plusMinuteButton", s.Show());
            s.Do("click gameBackButton");
            s.Do("wait 2");
            Assert.Contains("plusMinuteButton", Resume(s));
        }
        // A new login must keep the saved level.
        using (var s = LoginTests.LogInAgainWithPatient())
        {
            Assert.Contains("plusMinuteButton", Resume(s));
            SetHandsWrong(s);
            // A wrong answer at no star drops the level.
            Assert.Contains("The tasks will be a little easier now.", s.Show());
            s.Do("click Message Panel Button");
            Assert.DoesNotContain("plusMinuteButton", s.Show());
            s.Do("click gameBackButton");
            s.Do("wait 2");
        }
        using (var s = LoginTests.LogInAgainWithPatient())
        {
            string task = Resume(s);
            Assert.DoesNotContain("plusMinuteButton", task);
            // Level 6 is answered by choosing among answers, not by setting hands.
            Assert.Contains("Answer 1/Answer Button", task);
        }
    }

    // level 1: the month asked about answered right gives 18 points, wrong takes 9; leaving saves the session
    [Fact]
    public void CalendarQuestionRightAndWrong()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            Open(s, "Calendar", 1);
            Assert.Contains("Calendar Headline", s.Show());
            Answer(s, true);
            // Right at level 1: 100 + 18.
            Assert.Contains("scoreText \"118\"", s.Show());
            s.Do("click gameContinueButton");
            Answer(s, false);
            // Wrong: 118 - 9.
            Assert.Contains("scoreText \"109\"", s.Show());
            LeaveAndCheckSaved(s);
        }
    }
}
