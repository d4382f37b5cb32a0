/*
 * Drives the VISP level screen and training through a logged-in session's text commands. It checks
 * the rendered screen, the game's singleton data saver and the sessions stored on the server.
 * RightButton reads the training script's private current task to find the correct button for the
 * shown word, so the tests can answer right or wrong on purpose, and Score pulls the number out of
 * the score text. Each test opens its own session in a using block, which disposes it at the end.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

// VISP: sort words into groups (level 1); locked levels do not start.
public class VISPTests
{
    // the button of the shown word's group, from the game's current task
    static string RightButton()
    {
        var game = UnityEngine.Object.FindObjectOfType<VISPTrainingSceneScript>();
        // currentTask is non-public, so it is read by reflection; if the field is renamed,
        // GetField returns null and the GetValue call throws.
        var task = (VISPTask)typeof(VISPTrainingSceneScript).GetField("currentTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        // The item index wraps at 10 within the round, so an item index of 13 reads item 3 of the
        // current round.
        int group = task.items[task.roundNo][VISPDataSaver.instance.currentItemIndex % 10].groupNo;
        int btn = task.groups[task.roundNo].FindIndex(g => g.groupNo == group);
        // A group that is not among the round's buttons means the word fits none of them, so the
        // no-match button is the right answer.
        return btn < 0 ? "noMatchButton" : "GroupBtn" + btn;
    }

    /// <summary>
    /// Returns the leading digits of the score text, or an empty string when the screen has no
    /// score, so a missing score fails the equality checks instead of throwing.
    /// </summary>
    static string Score(string screen) { return Regex.Match(screen, "scoreTextLeft \"(\\d+)").Groups[1].Value; }

    // a locked level does not start; level 1 sorts words with one right and one wrong answer; the finished level is saved with the next level open
    [Fact]
    public void LockedLevelStaysAndLevelOneSortsWordsIntoGroups()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VISPSelectLevelScene VISP");
            s.Do("click durationToggle");
            s.Do("select durationSlider 4");
            Assert.Contains("durationSlider [slider] 4", s.Show());
            // Level 2 is locked for a new patient, so the click leaves the select screen up
            // without an instruction.
            s.Do("click Level2");
            string screen = s.Show();
            Assert.StartsWith("scene VISPSelectLevelScene", screen);
            Assert.DoesNotContain("instructionEndButton", screen);
            s.Do("click Level1");
            s.Do("click instructionEndButton");
            s.Do("wait 3");
            Assert.Contains("theGroupQuestionText", s.Show());
            Assert.Equal("100", Score(s.Last));
            s.Do("click " + RightButton());
            s.Do("wait 3");
            // A right answer adds 2, taking the score from 100 to 102; the wrong answer below
            // takes away 1, to 101, after a longer wait.
            Assert.Equal("102", Score(s.Show()));
            string right = RightButton();
            // Picks a button other than the right one: GroupBtn1 when GroupBtn0 is right,
            // otherwise GroupBtn0.
            s.Do("click " + (right == "GroupBtn0" ? "GroupBtn1" : "GroupBtn0"));
            s.Do("wait 10");
            Assert.Equal("101", Score(s.Show()));
            // Answers right until the saver's level changes from 0, with a cap of 60 clicks.
            for (int i = 0; i < 60 && VISPDataSaver.instance.level == 0; i++) { s.Do("click " + RightButton()); s.Do("wait 3"); }
            var sessions = SessionsOnServer.Overview("VISP");
            Assert.Single(sessions);
            // Starting from 100, 49 right answers at 2 points each and the one wrong answer at
            // minus 1 give 197.
            Assert.Equal(100 + 49 * 2 - 1, (int)sessions[0]["GamePoints"]);
            Assert.Equal(0, (int)sessions[0]["Level"]);
            // Index 1 of the availability list is the second level, which finishing level 1 opens.
            Assert.True((bool)SessionsOnServer.Post("api/getVISPTrainingContinueData")["LevelAvailable"][1]);
        }
    }

    // level 1 with 10 words right and 40 wrong: the errors count, the level stays
    [Fact]
    public void LevelOneWithManyErrorsStays()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VISPSelectLevelScene VISP");
            s.Do("click Level1");
            s.Do("click instructionEndButton");
            s.Do("wait 3");
            for (int i = 0; i < 70 && !s.Show().Contains("Grading"); i++)
            {
                string right = RightButton();
                // Only the first 10 items get the right answer; later ones get a wrong button and
                // the 10 s wait.
                bool ok = VISPDataSaver.instance.currentItemIndex < 10;
                s.Do("click " + (ok ? right : right == "GroupBtn0" ? "GroupBtn1" : "GroupBtn0"));
                s.Do(ok ? "wait 3" : "wait 10");
            }
            Assert.Contains("Let us practise this level once more.", s.Last);
            Assert.Equal(0, VISPDataSaver.instance.level);
        }
    }

    // level 4 (all levels open for this patient): the word decoded with the letter keyboard is accepted and earns points
    [Fact]
    public void LevelFourDecodesAWordWithTheLetterKeyboard()
    {
        using (var s = LoginTests.TherapistWithPatient(openAllLevels: true))
        {
            s.Do("scene VISPSelectLevelScene VISP");
            s.Do("click Level4");
            s.Do("click instructionEndButton");
            s.Do("wait 3");
            var game = UnityEngine.Object.FindObjectOfType<VISPTrainingSceneScript>();
            var task = (VISPTask)typeof(VISPTrainingSceneScript).GetField("currentTask", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
            string word = task.items[task.roundNo][VISPDataSaver.instance.currentItemIndex].word.ToUpperInvariant();
            Assert.Contains("Input0/letter \"" + word[0] + "\"", s.Show());
            // The first letter is already filled in, so only the rest is typed, each letter by the
            // key button at its index in the letter list.
            foreach (char c in word.Substring(1)) s.Do("click KeyBtn" + VISPDataSaver.instance.letterList.IndexOf(c.ToString()));
            string screen = s.Show();
            for (int i = 0; i < word.Length; i++) Assert.Contains("Input" + i + "/letter \"" + word[i] + "\"", screen);
            s.Do("click rightContinueBtn");
            s.Do("wait 3");
            // Each letter is worth 2 points, so a 5-letter word gives a score of 110.
            Assert.Equal((100 + 2 * word.Length).ToString(), Score(s.Show()));
        }
    }

    // a Korean patient (speech set on the edit screen) sees no levels 5 and 6; level 7 after them starts level 7
    [Fact]
    public void KoreanPatientStartsALevelAfterTheHiddenOnes()
    {
        using (var s = LoginTests.TherapistWithPatient(openAllLevels: true))
        {
            // Sets the patient's speech on the patient list and edit screens before the level
            // screen loads.
            foreach (var step in "click Patient Paul Patient;click OnEditPatButtonClicked;select speechDropdown 10;click OnContinueButtonClicked;wait 2".Split(';'))
                s.Do(step);
            s.Do("scene VISPSelectLevelScene VISP");
            string screen = s.Show();
            Assert.Contains("Level4 [button] \"4\"", screen);
            Assert.Contains("Level8 [button] \"8\"", screen);
            Assert.DoesNotContain("Level5", screen);
            s.Do("click Level7");
            s.Do("click instructionEndButton");
            s.Do("wait 3");
            Assert.Contains("scoreTextLeft \"100 / Level 7\"", s.Show());
        }
    }
}
