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
        return (TIME_QandA)typeof(TIMETrainingSceneScript).GetField("QandA", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(script);
    }

    static void Open(Session s, string area, int level)
    {
        s.Do("scene TIMEStartupScene TIME");
        s.Do("wait 2");
        s.Do("click " + area + " Button");
        s.Do("click Message Panel Button");
        s.Do("click Level " + level);
        s.Do("wait 2");
    }

    static void Answer(Session s, bool right)
    {
        var task = Task();
        int i = right ? task.correctAnswerIndex : (task.correctAnswerIndex + 1) % task.answers.Count;
        s.Do("click Answer " + (i + 1) + "/Answer Button");
        s.Do("wait 1");
    }

    // leaving saves the session with the points the screen showed; the next start offers Resume
    static void LeaveAndCheckSaved(Session s)
    {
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

    // a locked level does not start; the countdown stopped at 0 gives a golden star and 6 points, stopped too early takes 3; leaving saves the session
    [Fact]
    public void AnticipationStoppedInTimeGivesAStarAndTooEarlyTakesPoints()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene TIMEStartupScene TIME");
            s.Do("wait 2");
            s.Do("select countdownDurationSlider 3");
            Assert.Contains("countdownDurationLabel \"Countdown: 3 seconds\"", s.Show());
            s.Do("click Anticipation Button");
            s.Do("click Message Panel Button");
            s.Do("click Level 3");
            Assert.StartsWith("scene TIMESelectLevelScene", s.Show());
            s.Do("click Level 1");
            s.Do("wait 2");
            Assert.Contains("scoreText \"100\"", s.Show());
            Assert.DoesNotContain("star golden", s.Last);

            var clock = Stopwatch.StartNew();
            s.Do("click countdownStartButton");
            Thread.Sleep(3500 - (int)clock.ElapsedMilliseconds);
            s.Do("click countdownStopButton");
            s.Do("wait 1");
            Assert.Contains("scoreText \"106\"", s.Show());
            Assert.Contains("star golden", s.Last);

            s.Do("wait 5");
            s.Do("click countdownStopButton");
            s.Do("wait 1");
            Assert.Contains("scoreText \"103\"", s.Show());
            LeaveAndCheckSaved(s);
            // each task has its own result: one right of two
            var session = SessionsOnServer.Overview("TIME")[0];
            Assert.Equal(2, (int)session["NumResultsOfSession"]);
            Assert.Equal(1.0, (double)session["SumCorrectPercent"]);
        }
    }

    // level 1: the time read right gives 12 points, wrong takes 6; level 7: hands set right by drag and buttons, then wrong; leaving saves the session; after a new login Resume opens level 7 again
    [Fact]
    public void ClockReadAndSetRightAndWrong()
    {
        using (var s = LoginTests.TherapistWithPatient(1950, openAllLevels: true))
        {
            Open(s, "Clock", 1);
            Assert.Contains("Clock Face \"hands at", s.Show());
            Answer(s, true);
            Assert.Contains("scoreText \"112\"", s.Show());
            s.Do("click gameContinueButton");
            Answer(s, false);
            Assert.Contains("scoreText \"106\"", s.Show());
            s.Do("click gameBackButton");
            s.Do("wait 2");

            s.Do("click Level 7");
            s.Do("wait 2");
            var target = Task().hourMinute;
            var hands = UnityEngine.Object.FindObjectOfType<AnalogClockScript>();
            s.Do("drag minuteHand Dial " + (target.Minute / 5 == 0 ? 12 : target.Minute / 5));
            for (int i = 0; i < target.Minute % 5; i++) s.Do("click plusMinuteButton");
            int diff = ((target.Hour - hands.hour) % 24 + 24) % 24;
            for (int i = 0; i < diff; i++) s.Do("click plusHourButton");
            s.Do("click finishedButton");
            s.Do("wait 1");
            Assert.Contains("scoreText \"130\"", s.Show());
            Assert.Contains("finishedButton [button (disabled)] \"Correct!\"", s.Last);
            s.Do("click gameContinueButton");
            target = Task().hourMinute;
            s.Do(target.Hour % 12 == hands.hour % 12 && target.Minute == hands.minute + 1 ? "click minusMinuteButton" : "click plusMinuteButton");
            s.Do("click finishedButton");
            s.Do("wait 1");
            Assert.Contains("scoreText \"118\"", s.Show());
            LeaveAndCheckSaved(s);
        }
        using (var s = LoginTests.LogInAgainWithPatient())
        {
            s.Do("scene TIMEStartupScene TIME");
            s.Do("wait 2");
            s.Do("click Resume Button");
            Assert.Contains("plusMinuteButton", s.Show());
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
            Assert.Contains("scoreText \"118\"", s.Show());
            s.Do("click gameContinueButton");
            Answer(s, false);
            Assert.Contains("scoreText \"109\"", s.Show());
            LeaveAndCheckSaved(s);
        }
    }
}
