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
            // The toggle limits the training to the 4 scenes shown on its label.
            Assert.Contains("limitDurationLabel \"4 scenes\"", s.Show());
            s.Do("click Easy Button");
            Assert.Contains("Message Panel Button", s.Show());
            s.Do("click Message Panel Button");
            Assert.StartsWith("scene EYEWEnvironmentAll", s.Show());
            // 40 seconds is enough for the Easy street scene to end and the questions to start.
            s.Do("wait 40");
            Assert.StartsWith("scene EYEWQandAScene", s.Show());
            var qs = EYEWDataSaver.instance.questionsAndAnswers;
            Assert.True(qs.Count >= 2);
            int score = 100, rights = 0;
            string[] names = { "Yes Button", "No Button", "DontKnow Button" };
            for (int i = 0; i < qs.Count; i++)
            {
                // The answer choices below assume yes/no questions, which are the only kind here.
                Assert.True(qs[i].answerYesNo);
                Assert.Contains("questionNumText \"Question " + (i + 1) + " of " + qs.Count + "\"", s.Show());
                // Question 0 is answered right, question 1 with the other yes/no answer (1 − right
                // only works for 0 or 1), question 2 with "don't know" (index 2), and the rest
                // right.
                int right = qs[i].correctAnswerNo, choice = i == 1 ? 1 - right : i == 2 ? 2 : right;
                s.Do("click " + names[choice]);
                // Right +10, "don't know" −4, wrong −5. For the first three questions that is 100
                // + 10 − 5 − 4 = 101.
                score += choice == right ? 10 : choice == 2 ? -4 : -5;
                if (choice == right) rights++;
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
            // SumCorrectPercent is the fraction of right answers, compared to three places.
            Assert.Equal(rights / (double)qs.Count, (double)sessions[0]["SumCorrectPercent"], 3);
            // The stored TrainDuration matches the "4 scenes" label.
            Assert.Equal(4, (int)SessionsOnServer.Post("api/getEYEWTrainingContinueData")["Param"]["TrainDuration"]);
            s.Do("scene EYEWStartupScene EYEW");
            Assert.Contains("Resume Button [button] \"Continue where you stopped\"", s.Show());
        }
    }

    // the direction sign counts as seen only when its panel shows it; after its last scene EYEW starts again, where a street scene left before its questions is not counted as watched
    [Fact]
    public void TheSignIsSeenWithItsPanelAndEYEWStartsAgainAfterItsLastScene()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene EYEWStartupScene EYEW");
            s.Do("click limitDurationToggle");
            s.Do("select durationSlider 1");
            s.Do("click Easy Button");
            s.Do("click Message Panel Button");
            // At most four scenes are played; the loop ends early once no street scene follows.
            for (int scene = 0; scene < 4 && s.Show().StartsWith("scene EYEWEnvironmentAll"); scene++)
            {
                s.Do("wait 5");
                // This is checked after 5 seconds, while the direction panel can be on screen.
                bool sign = s.Show().Contains("Direction Panel/Direction Text");
                s.Do("wait 35");
                foreach (var q in EYEWDataSaver.instance.questionsAndAnswers)
                    if (q.question.Contains("direction sign")) Assert.Equal(sign ? q.AnserYes : q.AnserNo, q.correctAnswerNo);
                // Questions are answered "don't know" until the next street scene or the end.
                while (s.Show().Contains("questionNumText")) { s.Do("click DontKnow Button"); s.Do("click continueButton"); }
            }
            // After its last scene the training leaves to the module choice.
            Assert.StartsWith("scene ModuleChoiceScene", s.Show());
            s.Do("scene EYEWStartupScene EYEW");
            s.Do("click Easy Button");
            Assert.Contains("Message Panel Button", s.Show());

            // one scene and its questions, then a street scene left before its questions: the next scene answered is the last of two
            s.Do("click Message Panel Button");
            s.Do("wait 40");
            while (!s.Show().Contains("Scenes watched")) { s.Do("click DontKnow Button"); s.Do("click continueButton"); }
            Assert.Contains("Scenes watched: 1\\n", s.Last);
            Assert.Contains("One scene is left.", s.Last);
            s.Do("click continueButton");
            Assert.StartsWith("scene EYEWEnvironmentAll", s.Show());
            // Loading the start scene here leaves the street scene before its questions, so it is
            // not counted as watched.
            s.Do("scene EYEWStartupScene EYEW");
            s.Do("click Easy Button");
            s.Do("click Message Panel Button");
            s.Do("wait 40");
            while (!s.Show().Contains("Scenes watched")) { s.Do("click DontKnow Button"); s.Do("click continueButton"); }
            Assert.Contains("Scenes watched: 2\\n", s.Last);
            Assert.Contains("That was the last scene.", s.Last);
        }
    }

    // Medium: the scrolling banner shows a saying with its author; the questions after the scene ask for that author and for the billboard's news;
    // the answers of a question that is not yes/no are buttons of one name, told apart by their place; the right one earns 15 points,
    // clicked or chosen with the arrow keys and Return; after a new login Resume plays Medium again
    [Fact]
    public void MediumShowsASayingAsksForItsAuthorAndIsAnsweredByButton()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene EYEWStartupScene EYEW");
            s.Do("click Medium Button");
            s.Do("click Message Panel Button");
            string street = s.Show();
            // The street screen is kept so the author can be checked after the questions.
            Assert.Contains("Scrolltext1 \"Saying of the day: ", street);
            s.Do("wait 50");
            Assert.StartsWith("scene EYEWQandAScene", s.Show());
            var qs = EYEWDataSaver.instance.questionsAndAnswers;
            Assert.Contains(qs, q => q.question == "Which news did the billboard show?");
            var author = qs.Find(q => q.question == "Who said the saying on the scrolling banner?");
            Assert.Equal(5, author.answers.Count);
            // The right author stands in parentheses after the saying on the banner.
            Assert.Contains("(" + author.answers[author.correctAnswerNo] + ")\"", street);
            int i = qs.FindIndex(q => !q.answerYesNo);
            for (int k = 0; k < i; k++) { s.Do("click DontKnow Button"); s.Do("click continueButton"); }
            int right = qs[i].correctAnswerNo;
            Assert.Contains("answerButtonPrefab(Clone) [button] \"" + qs[i].answers[right] + "\"", s.Show());
            // The answer buttons share one name and are told apart by their 1-based place, hence
            // right + 1.
            s.Do("click answerButtonPrefab(Clone)#" + (right + 1));
            Assert.Contains("PointsText \"+15\"", s.Show());
            // by keys: once a key is pressed each question selects its first answer, DownArrow the next below, Return answers;
            // a second later the continue button is selected, and Return goes on
            s.Do("key UpArrow");
            s.Do("click continueButton");
            // The next non-yes/no question whose right answer is not the first one, so reaching it
            // needs DownArrow presses. FindIndex gives −1 when there is none, and qs[j] then
            // throws.
            int j = qs.FindIndex(i + 1, q => !q.answerYesNo && q.correctAnswerNo > 0);
            // For each question in between, Return answers with the first answer, then after a
            // second Return goes on.
            for (int k = i + 1; k < j; k++) { s.Do("key Return"); s.Do("wait 1"); s.Do("key Return"); }
            for (int k = 0; k < qs[j].correctAnswerNo; k++) s.Do("key DownArrow");
            // The arrow keys only move the selection; no answer is given before Return.
            Assert.DoesNotContain("PointsText", s.Show());
            s.Do("key Return");
            Assert.Contains("PointsText \"+15\"", s.Show());
            // the other questions answered "don't know" (or by their first button), then leaving: the session is saved at Medium
            while (!s.Show().Contains("Scenes watched"))
                s.Do(s.Last.Contains("Canvas/continueButton [button]") ? "click continueButton" : s.Last.Contains("DontKnow Button [button]") ? "click DontKnow Button" : "click answerButtonPrefab(Clone)#1");
            s.Do("key Escape");
            // The saved level is 1 for this Medium run.
            Assert.Equal(1, (int)SessionsOnServer.Overview("EYEW")[0]["Level"]);
            Assert.StartsWith("scene EYEWStartupScene", s.Show());
        }
        using (var s = LoginTests.LogInAgainWithPatient())
        {
            s.Do("scene EYEWStartupScene EYEW");
            s.Do("click Resume Button");
            s.Do("click Message Panel Button");
            Assert.Contains("Scrolltext1 \"Saying of the day: ", s.Show());
        }
    }
}
