using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// APHA aphasia exercises: a group chosen on APHAStartupScene, its exercises in APHATrainingScene.
public class APHATests
{
    /// <summary>
    /// Returns the quoted text of the element whose path ends in NAME, with an optional button tag
    /// before the text. A failed match gives "".
    /// </summary>
    static string Text(string screen, string name) { return Regex.Match(screen, "/" + Regex.Escape(name) + " (?:\\[button[^\\]]*\\] )?\"([^\"]*)\"").Groups[1].Value; }

    // chooses a group on the start screen and goes on to its first exercise (the level choice scene has no content in this source)
    static Session Start(string module, int group, string setting = null)
    {
        var s = LoginTests.TherapistWithPatient();
        Open(s, module, group, setting);
        return s;
    }

    static void Open(Session s, string module, int group, string setting = null)
    {
        s.Do("scene APHAStartupScene " + module);
        Assert.DoesNotContain("Resume", s.Show());
        if (setting != null) s.Do(setting);
        s.Do("click Group" + group);
        s.Do("click Message Panel Button");
        // When the level choice scene appears, the test loads the training scene directly.
        if (s.Show().StartsWith("scene APHASelectLevelScene")) s.Do("scene APHATrainingScene " + module);
        s.Do("wait 1");
        Assert.StartsWith("scene APHATrainingScene", s.Show());
        // Every fresh start shows 100 points.
        Assert.Equal("100", Text(s.Last, "scoreTextRight"));
    }

    // finishes a task with ACTION, checks the points shown and the score they lead to, then goes on; returns the evaluation message, if any
    static string Finish(Session s, string action, string points, string score)
    {
        s.Do(action);
        Assert.Equal(points, Text(s.Show(), "PointsText"));
        s.Do("wait 2");
        Assert.Equal(score, Text(s.Show(), "scoreTextRight"));
        s.Do("click OnGameContinueButtonClicked");
        s.Do("wait 1");
        return Text(s.Show(), "messageText");
    }

    // the level change saved the session: the server holds it with its result and points (100 gift points included)
    static void SavedOnServer(string module, int points, int group, int exercise)
    {
        // APH0's sessions are stored under "APHA", the other modules under their own names.
        var sessions = SessionsOnServer.Overview(module == "APH0" ? "APHA" : module);
        Assert.Single(sessions);
        // APH1-APH3 sessions are neither APH0's sessions nor its points
        if (module != "APH0") Assert.Empty(SessionsOnServer.Overview("APHA"));
        if (module != "APH0") Assert.Null(SessionsOnServer.Post("api/getAPHATrainingContinueData", new JObject { ["Module"] = "APH0" })["GamePoints"]);
        // The level change stored exactly one result.
        Assert.Equal(1, (int)sessions[0]["NumResultsOfSession"]);
        Assert.Equal(points, (int)sessions[0]["GamePoints"]);
        var cont = SessionsOnServer.Post("api/getAPHATrainingContinueData", new JObject { ["Module"] = module });
        Assert.Equal(group, (int)cont["Group"]);
        Assert.Equal(exercise, (int)cont["Exercise"]);
    }

    static string DragAll(Session s, params string[] dragTo)
    {
        // DragAll returns the click instead of doing it, so Finish performs it and checks the
        // points it gives.
        foreach (var d in dragTo) s.Do("drag " + d);
        s.Do("wait 1");
        Assert.Contains("FinishedButton [button] \"Finished\"", s.Show());
        return "click FinishedButton";
    }

    // multiple choice (Synonyms): a right answer earns points, one wrong answer loses a star, a second one goes back (here: stays at the first exercise)
    [Fact]
    public void MultipleChoiceRightThenTwiceWrong()
    {
        using (var s = Start("APH0", 0))
        {
            // Each pool entry is "question;right answer;…", split on ';' and trimmed. Single
            // throws if the shown question is missing from the pool or appears twice.
            var pool = TextParser.Instance.GetValuesModule("APHATrainingScene", "Exercise1", "APHAArea1").Select(e => e.Split(';').Select(p => p.Trim()).ToArray()).ToList();
            string right = pool.Single(p => p[0] == Text(s.Last, "QuestionText"))[1];
            string button = Regex.Match(s.Last, "(AnswerButton\\d) \\[button\\] \"" + right + "\"").Groups[1].Value;
            Assert.Equal("", Finish(s, "click " + button, "+12", "112"));
            // Three answer buttons are still offered after the first task.
            Assert.Equal(3, Regex.Matches(s.Last, "AnswerButton\\d \\[button\\] ").Count);

            for (int i = 0; i < 2; i++)
            {
                right = pool.Single(p => p[0] == Text(s.Last, "QuestionText"))[1];
                // The negative lookahead takes the first button whose text does not start with the
                // right answer.
                button = Regex.Match(s.Last, "(AnswerButton\\d) \\[button\\] \"(?!" + right + "\")").Groups[1].Value;
                string message = Finish(s, "click " + button, "-6", i == 0 ? "106" : "100");
                // The screen text shows line breaks as a backslash and n, so the expected message
                // spells them the same way.
                Assert.Equal(i == 0 ? "" : "This task was not solved.\\n\\nThis is the first exercise: let us practise it again.\\n\\nNext task:\\n\\nSynonyms", message);
            }
            // The answer buttons stay disabled while the evaluation message shows.
            Assert.Contains("AnswerButton0 [button (disabled)]", s.Last);
            s.Do("wait 2");
            // 100 + 12 − 6 − 6 = 100: each wrong answer costs half of a right one.
            SavedOnServer("APH0", 100 + 12 - 6 - 6, 0, 0);
            // a pause over the message ends in the next level's new task, whose result is a new one
            s.Do("click leftPauseButton");
            s.Do("click endPauseButton");
            s.Do("wait 1");
            Assert.Equal("", Text(s.Show(), "messageText"));
            Assert.Equal("Synonyms", Text(s.Last, "HeadlineText"));
            right = pool.Single(p => p[0] == Text(s.Last, "QuestionText"))[1];
            Assert.Equal("", Finish(s, "click " + Regex.Match(s.Last, "(AnswerButton\\d) \\[button\\] \"" + right + "\"").Groups[1].Value, "+12", "112"));
            s.Do("key Escape");
            s.Do("wait 2");
            // The task after the level change is a second result in the same session.
            Assert.Equal(2, (int)Assert.Single(SessionsOnServer.Overview("APHA"))["NumResultsOfSession"]);
        }
    }

    // a right answer goes on by itself: the visible continue button counts down and clicks
    [Fact]
    public void RightAnswerContinuesByItself()
    {
        using (var s = Start("APH0", 0))
        {
            var pool = TextParser.Instance.GetValuesModule("APHATrainingScene", "Exercise1", "APHAArea1").Select(e => e.Split(';').Select(p => p.Trim()).ToArray()).ToList();
            string right = pool.Single(p => p[0] == Text(s.Last, "QuestionText"))[1];
            s.Do("click " + Regex.Match(s.Last, "(AnswerButton\\d) \\[button\\] \"" + right + "\"").Groups[1].Value);
            Assert.Contains("AnswerButton0 [button (disabled)]", s.Show());
            s.Do("wait 4");
            // About four seconds later the next task's buttons are enabled without any click.
            Assert.Contains("AnswerButton0 [button] ", s.Show());
            Assert.Equal("112", Text(s.Last, "scoreTextRight"));
            // a pause ends with its button
            s.Do("click leftPauseButton");
            Assert.Contains("unsplashImageLoader/endPauseButton [button]", s.Show());
            s.Do("click endPauseButton");
            Assert.DoesNotContain("endPauseButton", s.Show());
        }
    }

    // match pairs by drag (Word pairs): each word dragged onto the slot of its partner; wrong pairs lose points, twice wrong goes back to the group before
    [Fact]
    public void MatchPairsByDragRightThenTwiceWrong()
    {
        using (var s = Start("APH0", 2))
        {
            Assert.Equal("Word pairs", Text(s.Last, "HeadlineText"));
            // Three right pairs give +26; a wrong set costs half, −13, whether one pair or none is
            // right.
            Assert.Equal("", Finish(s, DragAll(s, "DragImage0 DropTargetImage0", "DragImage1 DropTargetImage1", "DragImage2 DropTargetImage2"), "+26", "126"));
            Assert.Equal("", Finish(s, DragAll(s, "DragImage0 DropTargetImage1", "DragImage1 DropTargetImage2", "DragImage2 DropTargetImage0"), "-13", "113"));
            string message = Finish(s, DragAll(s, "DragImage0 DropTargetImage1", "DragImage1 DropTargetImage0", "DragImage2 DropTargetImage2"), "-13", "100");
            Assert.Equal("You solved 33% of the task and have 100 points now.\\n\\nLet us practise the group of exercises before.\\n\\nNext task:\\n\\nVocabulary", message);
            s.Do("wait 2");
            SavedOnServer("APH0", 100 + 26 - 13 - 13, 2, 0);
            // SumCorrectPercent is stored as a fraction: one of three pairs right gives 0.33,
            // compared to two places.
            Assert.Equal(1 / 3.0, (double)SessionsOnServer.Overview("APHA")[0]["SumCorrectPercent"], 2);
        }
    }

    // ordering (Numbers): the numbers dragged onto the slots in screen order, smallest first; a wrong order goes back (here: stays at the first exercise)
    [Fact]
    public void OrderingWrongThenRight()
    {
        using (var s = Start("APH3", 0))
        {
            Assert.Equal("Numbers", Text(s.Last, "HeadlineText"));
            for (int task = 0; task < 2; task++)
            {
                var slots = Regex.Matches(s.Show(), "playArea/(DropTargetImage\\d+) \\[").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                var numbers = Regex.Matches(s.Last, "playArea/DragImage(\\d+) \\[").Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).OrderBy(n => n).ToList();
                Assert.Equal(6, slots.Count);
                // Swapping the two smallest numbers leaves 4 of 6 slots right, which gives 67 %
                // and −9, half of a right task's +18.
                if (task == 0) { numbers.Reverse(0, 2); }
                string finish = DragAll(s, slots.Select((slot, i) => "DragImage" + numbers[i] + " " + slot).ToArray());
                if (task == 0)
                {
                    string message = Finish(s, finish, "-9", "91");
                    Assert.Equal("You solved 67% of the task and have 91 points now.\\n\\nThis is the first exercise: let us practise it again.\\n\\nNext task:\\n\\nNumbers", message);
                    // The message needs one more continue before the next task starts.
                    s.Do("click OnGameContinueButtonClicked");
                    s.Do("wait 1");
                }
                else Assert.Equal("", Finish(s, finish, "+18", "109"));
            }
            SavedOnServer("APH3", 100 - 9, 0, 0);
        }
    }

    // sentence parts: five right tasks go on to the next exercise; there a part dropped on the slot of another column goes back, on its own column it stays
    [Fact]
    public void SentencePartsLevelUpAndWrongColumnDropRefused()
    {
        // With numTasksSlider at 1, five right tasks at +24 each give 100 + 5 × 24 = 220 and move
        // to the next exercise.
        using (var s = Start("APH2", 4, "select numTasksSlider 1"))
        {
            Assert.Equal("Sentence parts", Text(s.Last, "HeadlineText"));
            string message = "";
            for (int task = 1; task <= 5; task++)
                message = Finish(s, DragAll(s, "DragImage_0_0 DropTargetImage_0_0", "DragImage_0_1 DropTargetImage_0_1", "DragImage_0_2 DropTargetImage_0_2"), "+24", (100 + 24 * task).ToString());
            Assert.Equal("You solved 100% of the task and have 220 points now.\\n\\nWell done! Now the next exercise.\\n\\nNext task:\\n\\nSentence parts", message);
            s.Do("click OnGameContinueButtonClicked");
            s.Do("wait 1");
            Assert.Contains("DropTargetImage_1_0 [image", s.Show());

            var part = UnityEngine.GameObject.Find("DragImage_0_0").GetComponent<UnityEngine.RectTransform>();
            var before = part.localPosition;
            var ownSlot = UnityEngine.GameObject.Find("DropTargetImage_0_0").GetComponent<UnityEngine.RectTransform>().localPosition;
            s.Do("drag DragImage_0_0 DropTargetImage_1_0");
            s.Do("wait 1");
            // Dropped on another column's slot, the part returns to the position it had before the
            // drag.
            Assert.Equal(before, part.localPosition);
            s.Do("drag DragImage_0_0 DropTargetImage_0_0");
            s.Do("wait 1");
            // Dropped on its own slot, the part takes that slot's local position.
            Assert.Equal(ownSlot, part.localPosition);
            SavedOnServer("APH2", 220, 4, 0);
        }
    }

    // odd one out (Connections): the word after "!" in the pool earns points, one of the words that belong loses them;
    // after leaving, APH2 in the same login stores its own session beside APH3's
    [Fact]
    public void OddOneOutRightThenWrongThenAPH2()
    {
        using (var s = Start("APH3", 2))
        {
            Assert.Equal("Connections", Text(s.Last, "HeadlineText"));
            // Pool entries hold the odd word or words after '!', separated by ';'. An entry
            // without '!' makes [1] throw.
            var odd = TextParser.Instance.GetValuesModule("APHATrainingScene", "Exercise5", "APHAArea4").SelectMany(e => e.Split('!')[1].Split(';')).Select(w => w.Trim()).ToList();
            // Reads the screen again on each call, so the buttons are those of the current task.
            string Button(bool right) { return Regex.Matches(s.Show(), "(AnswerButton\\d) \\[button\\] \"([^\"]*)\"").Cast<Match>().First(m => odd.Contains(m.Groups[2].Value) == right).Groups[1].Value; }
            Assert.Equal("", Finish(s, "click " + Button(true), "+24", "124"));
            Assert.Equal("", Finish(s, "click " + Button(false), "-12", "112"));
            s.Do("key Escape");
            s.Do("wait 2");
            Open(s, "APH2", 4);
            Finish(s, DragAll(s, "DragImage_0_0 DropTargetImage_0_0", "DragImage_0_1 DropTargetImage_0_1", "DragImage_0_2 DropTargetImage_0_2"), "+24", "124");
            s.Do("key Escape");
            s.Do("wait 2");
            // APH3 and APH2 each keep their own single session and points.
            Assert.Equal(112, (int)Assert.Single(SessionsOnServer.Overview("APH3"))["GamePoints"]);
            Assert.Equal(124, (int)Assert.Single(SessionsOnServer.Overview("APH2"))["GamePoints"]);
        }
    }

    // leaving the training (back) sends what was trained since the last level change; the next start offers Resume, which shows the points sent
    [Fact]
    public void LeavingTheTrainingSavesTheSession()
    {
        using (var s = Start("APH0", 0))
        {
            var pool = TextParser.Instance.GetValuesModule("APHATrainingScene", "Exercise1", "APHAArea1").Select(e => e.Split(';').Select(p => p.Trim()).ToArray()).ToList();
            string right = pool.Single(p => p[0] == Text(s.Last, "QuestionText"))[1];
            Finish(s, "click " + Regex.Match(s.Last, "(AnswerButton\\d) \\[button\\] \"" + right + "\"").Groups[1].Value, "+12", "112");
            // Nothing is stored before leaving the training.
            Assert.Empty(SessionsOnServer.Overview("APHA"));
            s.Do("key Escape");
            s.Do("wait 2");
            Assert.DoesNotContain("scene APHATrainingScene", s.Show());
            Assert.Single(SessionsOnServer.Overview("APHA"));
            s.Do("scene APHAStartupScene APH0");
            Assert.Contains("Resume Button [button] \"Continue where you stopped\"", s.Show());
            s.Do("click Resume Button");
            s.Do("wait 1");
            Assert.Equal("112", Text(s.Show(), "scoreTextRight"));
        }
    }
}
