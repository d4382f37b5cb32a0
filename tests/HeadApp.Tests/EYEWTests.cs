using Xunit;

// EYEW: watch a street scene, then answer its questions.
public class EYEWTests
{
    // Easy, limited to the scenes the slider shows: one street scene watched, its questions answered right, wrong and "don't know" with their points; the session is saved, the next start offers Resume
    [Fact]
    public void WatchAStreetSceneAndAnswerItsQuestions()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene EYEWStartupScene EYEW");
            Assert.DoesNotContain("Resume", s.Show());
            s.Do("click limitDurationToggle");
            Assert.Contains("limitDurationLabel \"4 scenes\"", s.Show());
            s.Do("click Easy Button");
            Assert.Contains("Message Panel Button", s.Show());
            s.Do("click Message Panel Button");
            Assert.StartsWith("scene EYEWEnvironmentAll", s.Show());
            s.Do("wait 40");
            Assert.StartsWith("scene EYEWQandAScene", s.Show());
            var qs = EYEWDataSaver.instance.questionsAndAnswers;
            Assert.True(qs.Count >= 2);
            int score = 100;
            string[] names = { "Yes Button", "No Button", "DontKnow Button" };
            for (int i = 0; i < qs.Count; i++)
            {
                Assert.True(qs[i].answerYesNo);
                Assert.Contains("questionNumText \"Question " + (i + 1) + " of " + qs.Count + "\"", s.Show());
                int right = qs[i].correctAnswerNo, choice = i == 1 ? 1 - right : i == 2 ? 2 : right;
                s.Do("click " + names[choice]);
                score += choice == right ? 10 : choice == 2 ? -4 : -5;
                Assert.Contains("PointsText \"" + (choice == right ? "+10" : choice == 2 ? "-4" : "-5") + "\"", s.Show());
                s.Do("click continueButton");
                Assert.Contains("scoreText \"" + score + "\"", s.Show());
            }
            Assert.Contains("QandAScene/instructionText", s.Show());
            s.Do("key Escape");
            Assert.StartsWith("scene EYEWStartupScene", s.Show());
            var sessions = SessionsOnServer.Overview("EYEW");
            Assert.Single(sessions);
            Assert.Equal(score, (int)sessions[0]["GamePoints"]);
            Assert.Equal(4, (int)SessionsOnServer.Post("api/getEYEWTrainingContinueData")["Param"]["TrainDuration"]);
            s.Do("scene EYEWStartupScene EYEW");
            Assert.Contains("Resume Button [button] \"Resume\"", s.Show());
        }
    }
}
