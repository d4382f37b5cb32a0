/*
 * Drives the VISC screenings through the Session's text commands ("scene", "click", "select",
 * "wait", "Show") and reads the answers the game expects from its private fields by reflection, so
 * each test can answer right or wrong on purpose. Choose sets the wanted screening toggles, and
 * StartScreenings also declines the click training. Move, ToAndFro and Solve act on the tower's
 * state string, and Solve finds a shortest move list before clicking it. Each test then checks the
 * results posted to the server's screening overview and reopens the selection screen to see the
 * finished screening disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

// VISC: the click training and the nine screenings run to their ends; a second start the same day is refused.
public class VISCTests
{
    /// <summary>
    /// Picks therapy reason 1, then compares each of the nine toggles' shown state with the wanted
    /// set and clicks only where they differ, so toggles already on stay on and unwanted ones are
    /// switched off.
    /// </summary>
    static void Choose(Session s, params int[] screenings)
    {
        s.Do("scene VISCSelectScreeningScene VISC");
        s.Do("select therapyReasonDropdown 1");
        s.Do("click continueButton");
        // Show is read again on each pass because a click changes what the screen reports.
        for (int i = 0; i < 9; i++)
            if (s.Show().Contains("screeningToggle" + i + " [toggle on]") != screenings.Contains(i)) s.Do("click screeningToggle" + i);
    }

    // the digits to tap in this round, smallest first, from the game's working memory task
    static List<int> Digits()
    {
        var wm = UnityEngine.Object.FindObjectOfType<VISCWorkingMemoryScript>();
        // The game's private "numbers" list is copied into a new list, so reversing or reordering
        // it here leaves the game's list as it is.
        return new List<int>((List<int>)typeof(VISCWorkingMemoryScript).GetField("numbers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wm));
    }

    static void Tap(Session s, IEnumerable<int> digits)
    {
        // A real 200 ms pause of wall-clock time comes before each tap, unlike the game-time
        // "wait" commands.
        foreach (int d in digits) { Thread.Sleep(200); s.Do("click wmGrid/" + d); }
    }

    // click training, then working memory: one round right, two wrong end the test; the result is saved, the menu's Why text gives its share, and the test is refused again the same day
    [Fact]
    public void ClickTrainingThenWorkingMemoryToItsEndIsSavedAndRefusedTheSameDay()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            Choose(s, 3);
            Assert.Contains("screeningToggle3 [toggle on]", s.Show());
            s.Do("click continueButton");
            s.Do("click yesButton");
            // Fifteen alternating clicks starting on the left: eight left, seven right.
            for (int i = 0; i < 15; i++) s.Do(i % 2 == 0 ? "click leftTrainButton" : "click rightTrainButton");
            Assert.Contains("Well done!", s.Show());
            s.Do("click continueButton");
            s.Do("click continueButton");
            Assert.StartsWith("scene VISCScreeningScene", s.Show());
            Assert.Contains("Working memory", s.Last);
            s.Do("click continueButton");
            s.Do("click continueButton");
            s.Do("wait 12");
            // The first working memory round asks for two digits and is tapped in the expected
            // order; the next round asks for three.
            Assert.Contains("wmNumberCounterText \"2 digits to go\"", s.Show());
            var digits = Digits();
            Tap(s, digits);
            s.Do("wait 15");
            Assert.Contains("wmNumberCounterText \"3 digits to go\"", s.Show());
            for (int round = 0; round < 2; round++)
            {
                digits = Digits();
                // The list is rotated by one, so [1, 4, 7] is tapped as 4, 7, 1.
                Tap(s, digits.Skip(1).Concat(digits.Take(1)));   // each digit in a wrong place
                s.Do("wait 15");
            }
            Assert.Contains("taskFinishedPanel", s.Show());
            var saved = (Newtonsoft.Json.Linq.JArray)SessionsOnServer.Post("api/screening/getVISCSessionsOverview")["Results"];
            Assert.Single(saved);
            Assert.Equal("WorkingMemory", (string)saved[0]["Screening"]);
            // Three rounds were played: one of two digits and two of three digits.
            Assert.Equal(new[] { 2, 3, 3 }, saved[0]["ResultPayload"]["NumberCounts"].Select(x => (int)x));
            // In each rotated three-digit round all three taps are wrong, which gives three errors
            // for each of those rounds.
            Assert.Equal(new[] { 0, 3, 3 }, saved[0]["ResultPayload"]["ErrorCounts"].Select(x => (int)x));

            s.Do("click continueButton");
            Assert.StartsWith("scene ShowScreeningResultsScene", s.Show());
            s.Do("scene ModuleChoiceScene");
            s.Do("wait 2");
            s.Do("click CMEM/Why Button Panel/Why Button");
            Assert.Contains("CMEM/Why Info Panel/Why Info Text", s.Show());
            Assert.Contains("correct answers: <color=#7FFF00>25%</color>", s.Last);   // 2 of the 8 digits right
            s.Do("scene VISCSelectScreeningScene VISC");
            string screen = s.Show();
            Assert.Contains("screeningToggle3 [toggle off (disabled)]", screen);
            Assert.Contains("screening3/duration \"possible again from", screen);
            Assert.Contains("screeningToggle5 [toggle on]", screen);
        }
    }

    // chooses the screenings, skips the click training and opens the first test's title page
    static void StartScreenings(Session s, params int[] screenings)
    {
        Choose(s, screenings);
        s.Do("click continueButton");
        s.Do("click noButton");
        s.Do("click continueButton");
    }

    static T Field<T>(object o, string name)
    {
        // GetField returns null for an unknown or non-private name, so a misspelt field name ends
        // in a NullReferenceException here and not in a wrong answer.
        return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    // taps the partner of the asked word (from the game's word pairs task) or another grid word, then Continue
    static void Pair(Session s, bool right)
    {
        var wp = UnityEngine.Object.FindObjectOfType<VISCWordPairsScript>();
        string correct = Field<string>(wp, "correctWord");
        // A wrong answer is the first grid child whose name is not the correct word, because the
        // grid children are named by their words, as the clicks "wpGrid/" + word rely on.
        string word = right ? correct : Field<UnityEngine.UI.GridLayoutGroup>(wp, "wpGrid").transform.Cast<UnityEngine.Transform>().Select(t => t.name).First(n => n != correct);
        s.Do("click wpGrid/" + word);
        s.Do("click continueButton");
    }

    static VISCEditTowers Towers(string box)
    {
        // Single throws unless exactly one VISCEditTowers object has that name.
        return UnityEngine.Object.FindObjectsOfType<VISCEditTowers>().Single(t => t.name == box);
    }

    // moves the top brick of the played tower's pile 'from' onto pile 'to'
    static void Move(Session s, int from, int to)
    {
        // The state is a string of three piles separated by ';', and the last character of a pile
        // is its top brick. For "ab;;c", pile 0 is "ab", so its top brick is clicked as Brickb.
        string pile = Towers("tlLeftBox").GetTowerState().Split(';')[from];
        s.Do("click tlLeftBox/Pile" + from + "/Brick" + pile[pile.Length - 1]);
        s.Do("click tlLeftBox/Pile" + to);
    }

    // moves one brick to and fro, which never reaches a goal two moves away
    static void ToAndFro(Session s, int count)
    {
        // The brick moves from the first non-empty pile to the next pile (mod 3) and back. An even
        // count brings the tower back to where it started.
        int from = Towers("tlLeftBox").GetTowerState().Split(';').ToList().FindIndex(p => p.Length > 0), to = (from + 1) % 3;
        for (int i = 0; i < count; i++) Move(s, i % 2 == 0 ? from : to, i % 2 == 0 ? to : from);
    }

    // the fewest moves from the played tower to the goal the game set
    static void Solve(Session s)
    {
        string start = Towers("tlLeftBox").GetTowerState(), goal = Towers("tlLeftBox").goalTowerState;
        // Each state reached maps to its parent state and the move (from pile, to pile) that led
        // to it. The start maps to null, which ends the walk back.
        var prev = new Dictionary<string, Tuple<string, int, int>> { [start] = null };
        var queue = new Queue<string>(new[] { start });
        // A breadth-first search finds the goal in the fewest moves, since every move counts as
        // one. If the goal were never reached, the queue would run empty and Dequeue would throw.
        while (!prev.ContainsKey(goal))
        {
            string state = queue.Dequeue();
            var piles = state.Split(';');
            // Any top brick may go onto any other pile; the search sets no limit on pile height.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    if (i != j && piles[i].Length > 0)
                    {
                        // Each candidate gets its own copy of the piles so the sibling moves do
                        // not change one another.
                        var next = (string[])piles.Clone();
                        // The top brick is appended to pile j before pile i is shortened, because
                        // the brick is read from next[i].
                        next[j] += next[i][next[i].Length - 1];
                        next[i] = next[i].Substring(0, next[i].Length - 1);
                        string n = string.Join(";", next);
                        if (!prev.ContainsKey(n)) { prev[n] = Tuple.Create(state, i, j); queue.Enqueue(n); }
                    }
        }
        var moves = new List<Tuple<string, int, int>>();
        // The path is rebuilt from the goal back to the start, inserting each move at the front so
        // the moves come out in playing order.
        for (string st = goal; prev[st] != null; st = prev[st].Item1) moves.Insert(0, prev[st]);
        foreach (var m in moves) Move(s, m.Item2, m.Item3);
    }

    static Newtonsoft.Json.Linq.JArray Saved()
    {
        return (Newtonsoft.Json.Linq.JArray)SessionsOnServer.Post("api/screening/getVISCSessionsOverview")["Results"];
    }

    static string Reopened(Session s)
    {
        // Going to the module choice first makes the selection scene load again, so it shows the
        // day's finished screenings.
        s.Do("scene ModuleChoiceScene");
        s.Do("wait 2");
        s.Do("scene VISCSelectScreeningScene VISC");
        return s.Show();
    }

    // word pairs: three rounds with fewer errors each, then (after working memory and planning) the delayed recall; both saved, refused the same day
    [Fact]
    public void WordPairsWithRecallToItsEndIsSavedAndRefusedTheSameDay()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            // Word pairs, working memory and planning are chosen, and toggle 6 brings the recall
            // that is saved as WordPairs2.
            StartScreenings(s, 0, 3, 5, 6);
            Assert.Contains("\"Test: Word pairs\"", s.Show());
            s.Do("click continueButton");
            s.Do("click wpGrid/moon");
            s.Do("click continueButton");
            for (int round = 0; round < 3; round++)
            {
                s.Do("wait 30");
                Assert.Contains("wpQuestionText \"Which word belonged to", s.Show());
                // Questions below 2 - round are answered wrongly: two in round 0, one in round 1
                // and none in round 2. This gives the NumErrors 2, 1, 0 asserted below.
                for (int q = 0; q < 6; q++) Pair(s, q >= 2 - round);
            }
            Assert.Contains("taskFinishedText \"You have finished the first test.\"", s.Show());
            var saved = Saved();
            Assert.Equal("WordPairs1", (string)saved.Single()["Screening"]);
            Assert.Equal(new[] { 2, 1, 0 }, saved[0]["ResultPayload"]["NumErrors"].Select(x => (int)x));

            s.Do("click continueButton");
            s.Do("click continueButton");
            s.Do("click continueButton");
            for (int round = 0; round < 2; round++)
            {
                s.Do("wait 15");
                var digits = Digits();
                digits.Reverse();
                Tap(s, digits);
            }
            s.Do("wait 2");
            s.Do("click continueButton");
            s.Do("click continueButton");
            s.Do("click continueButton");
            s.Do("wait 4");
            // Twenty to-and-fro moves end this planning task without solving it; one click on
            // understandButton then leads to the end of the third test.
            ToAndFro(s, 20);
            s.Do("click understandButton");
            s.Do("wait 1");
            Assert.Contains("\"You have finished the third test.\"", s.Show());

            s.Do("click continueButton");
            Assert.Contains("\"Test: Word pairs (recall)\"", s.Show());
            s.Do("click continueButton");
            s.Do("click continueButton");
            s.Do("wait 2");
            Assert.Contains("wpQuestionText \"Which word belonged to", s.Show());
            // Only question 3 is answered wrongly, which is the single error asserted for
            // WordPairs2.
            for (int q = 0; q < 6; q++) Pair(s, q != 3);
            Assert.Contains("taskFinishedText \"You have finished all tests. Thank you!\"", s.Show());
            saved = Saved();
            // The names are sorted, so the order in which the server lists the results does not
            // matter.
            Assert.Equal(new[] { "Planning", "WordPairs1", "WordPairs2", "WorkingMemory" }, saved.Select(r => (string)r["Screening"]).OrderBy(x => x));
            Assert.Equal(1, (int)saved.Single(r => (string)r["Screening"] == "WordPairs2")["ResultPayload"]["NumErrors"]);

            string screen = Reopened(s);
            Assert.Contains("screeningToggle0 [toggle off (disabled)]", screen);
            Assert.Contains("screeningToggle6 [toggle off (disabled)]", screen);
        }
    }

    // Tower of London: solved in the fewest moves, solved with two moves too many (learn feedback), aborted after 20 moves; saved, refused the same day
    [Fact]
    public void TowerOfLondonToItsEndIsSavedAndRefusedTheSameDay()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            StartScreenings(s, 5);
            Assert.Contains("\"Test: Planning\"", s.Show());
            s.Do("click continueButton");
            s.Do("click continueButton");
            s.Do("wait 4");
            // Solved in the fewest moves, the first round shows no learn feedback.
            Solve(s);
            s.Do("wait 4");
            Assert.DoesNotContain("tlLearnFeedbackText", s.Show());
            // Two moves there and back bring the tower back to its start, and Solve adds the 2
            // fewest moves, so 4 are used: 2 more than needed.
            ToAndFro(s, 2);
            Solve(s);
            Assert.Contains("tlLearnFeedbackText \"This could be done in 2 moves; you needed 4, that is 2 more.\"", s.Show());
            s.Do("click understandButton");
            s.Do("wait 4");
            ToAndFro(s, 20);
            Assert.Contains("you needed 20, that is 18 more.\"", s.Show());
            s.Do("click understandButton");
            s.Do("wait 1");
            Assert.Contains("taskFinishedText \"You have finished all tests. Thank you!\"", s.Show());
            var saved = Saved();
            Assert.Equal("Planning", (string)saved.Single()["Screening"]);
            // Each of the three rounds needs 2 moves at the fewest. The used moves 2, 4 and 20
            // follow from the three rounds played above.
            Assert.Equal(new[] { 2, 2, 2 }, saved[0]["ResultPayload"]["NoMinMovesToSolution"].Select(x => (int)x));
            Assert.Equal(new[] { 2, 4, 20 }, saved[0]["ResultPayload"]["NoUsedMovesToSolution"].Select(x => (int)x));

            s.Do("click continueButton");
            Assert.Contains("screeningToggle5 [toggle off (disabled)]", Reopened(s));
        }
    }

    // types the word finder's word, or its letters backwards
    static void Word(Session s, bool right)
    {
        string word = Field<string>(UnityEngine.Object.FindObjectOfType<VISCWordFinderScript>(), "wordToFind");
        // Each letter is clicked by its character name; a wrong answer taps the same letters in
        // reverse order.
        foreach (char c in right ? word : new string(word.Reverse().ToArray())) s.Do("click circleImageRT/" + c);
        s.Do("wait 3");
    }

    // path finder, mosaic, word finder and both questionnaires, each with right and wrong answers: all five saved
    [Fact]
    public void PathFinderMosaicWordFinderAndQuestionnairesToTheirEndsAreSaved()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            StartScreenings(s, 1, 2, 4, 7, 8);
            var log = new System.IO.StringWriter();     // no error while they run (the fades need the tasks panel's CanvasGroup)
            var stderr = Console.Error;
            // Console.Error is redirected into the log until the last questionnaire ends, and it
            // is restored before the log is searched.
            Console.SetError(log);
            s.Do("click continueButton");
            Assert.Contains("pfTaskPanel/5 [button] \"6 | End\"", s.Show());
            for (int round = 0; round < 2; round++)
            {
                s.Do("click continueButton");
                // In round 0, item 7 is clicked before item 0. That is the one wrong click; the
                // items are then clicked 0 to 19 in order, which gives twenty timings for each
                // round.
                if (round == 0) s.Do("click pfTaskPanel/7");
                for (int i = 0; i < 20; i++) s.Do("click pfTaskPanel/" + i);
                s.Do("wait 1");
            }
            Assert.Contains("\"You have finished the first test.\"", s.Show());

            s.Do("click continueButton");
            s.Do("click continueButton");
            s.Do("click continueButton");
            foreach (int pieces in new[] { 2, 6, 9 })
                for (int i = 0; i < pieces; i++)
                {
                    s.Do("click mtSourceGridPanel/" + i);
                    // In the two-piece mosaic only, the first piece is first dropped on
                    // destination 1, which is the single wrong insertion asserted as 1, 0, 0.
                    if (pieces == 2 && i == 0) s.Do("click mtDestinationGridPanel/1");
                    s.Do("click mtDestinationGridPanel/" + i);
                }
            s.Do("wait 1");
            Assert.Contains("\"You have finished the second test.\"", s.Show());

            s.Do("click continueButton");
            s.Do("click continueButton");
            Assert.Contains("wfExample2Text \"Here it is BLUE.", s.Show());
            s.Do("click continueButton");
            // One word is found and two are typed backwards. Each backwards word is saved with the
            // time -2, as asserted below.
            Word(s, true);
            Word(s, false);
            Word(s, false);
            Assert.Contains("\"You have finished the third test.\"", s.Show());

            // The two questionnaires have 6 and 17 questions. Answer q % 4 gives 0, 1, 2, 3, 0, 1
            // for the first of them.
            foreach (int count in new[] { 6, 17 })
            {
                s.Do("click continueButton");
                s.Do("click continueButton");
                s.Do("click continueButton");
                for (int q = 0; q < count; q++)
                {
                    s.Do("wait 1");
                    s.Do("click answer" + q % 4);
                    s.Do("click continueButton");
                }
            }
            Assert.Contains("\"You have finished all tests. Thank you!\"", s.Show());
            Console.SetError(stderr);
            Assert.DoesNotMatch("Exception|Error", log.ToString());

            // ToDictionary keys the results by screening name and throws if the server returns one
            // screening twice.
            var saved = Saved().ToDictionary(r => (string)r["Screening"], r => r["ResultPayload"]);
            Assert.Equal(new[] { 1, 0 }, saved["PathFinder"]["NumWrongClicks"].Select(x => (int)x));
            Assert.Equal(new[] { 20, 20 }, saved["PathFinder"]["MsToFindItem"].Select(x => x.Count()));
            Assert.Equal(20, saved["PathFinder"]["ItemPos"][0].Select(p => p.ToString()).Distinct().Count());   // where each item was clicked
            Assert.All(saved["PathFinder"]["ItemPos"][0].SelectMany(p => p), c => Assert.InRange((double)c, 0, 1));   // as shares of the screen
            Assert.Equal(new[] { 2, 6, 9 }, saved["Mosaic"]["CorrectInsertedPieces"].Select(x => (int)x));
            Assert.Equal(new[] { 1, 0, 0 }, saved["Mosaic"]["WrongInsertedPieces"].Select(x => (int)x));
            Assert.Equal(new[] { "CAT", "PEAR", "LION" }, saved["WordFinding"]["WordsToFind"].Select(x => (string)x));
            Assert.Equal(new[] { -2, -2 }, saved["WordFinding"]["WordFindTime"].Skip(1).Select(x => (int)x));
            Assert.Equal(new[] { 0, 1, 2, 3, 0, 1 }, saved["QuestionnaireFeelings"]["AnswerPoints"].Select(x => (int)x));
            Assert.Equal(17, saved["QuestionnaireActivity"]["AnswerPoints"].Count());
        }
    }
}
