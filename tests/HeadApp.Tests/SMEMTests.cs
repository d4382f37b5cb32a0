using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

// SMEM (find the memorised card) and CMEM (classic pairs), both in SMEMTrainingScene.
public class SMEMTests
{
    static List<string> Cards(string screen)
    {
        // The label is captured with \w*, so it is empty for picture-only cards; only word modes
        // give names to compare.
        return Regex.Matches(screen, "searchArea/\\d+ \\[button\\] \"(\\w*)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
    }

    static string Score(string screen) { return Regex.Match(screen, "scoreText \"(-?\\d+)\"").Groups[1].Value; }

    /// <summary>
    /// [^\]]* lets the button carry a state after "button". The result is empty when no card to
    /// find is shown, and FindAll stops on that.
    /// </summary>
    static string Target(string screen) { return Regex.Match(screen, "compareButton \\[button[^\\]]*\\] \"(\\w+)\"").Groups[1].Value; }

    // clicks the card of each shown word until the round ends; returns the number of clicks
    static int FindAll(Session s, List<string> cards)
    {
        int n = 0;
        // n < 5 bounds the loop, so a target that stays shown cannot hang the test.
        for (string t; (t = Target(s.Show())) != "" && n < 5; n++)
        {
            s.Do("click searchArea/" + cards.IndexOf(t));
            // The wait lets the feedback clear and the next card to find appear.
            s.Do("wait 3");
        }
        return n;
    }

    static Session Start(string module, string untickTheme = null)
    {
        var s = LoginTests.TherapistWithPatient();
        // The theme is unticked before the module opens, so its cards are drawn without it.
        if (untickTheme != null) foreach (var c in new[] { "scene ThemeChoiceScene", "click themeButtonsPanel/" + untickTheme, "click OnContinueButtonClicked", "wait 2" }) s.Do(c);
        return Open(s, module);
    }

    static Session Open(Session s, string module)
    {
        s.Do("scene SMEMStartupScene " + module);
        // A new patient has no saved session to resume.
        Assert.DoesNotContain("Resume", s.Show());
        // Word/word mode gives the cards and the card to find readable names for Cards and Target.
        s.Do("click AMode WordWord Toggle");
        s.Do("click Easy Button");
        s.Do("click Message Panel Button");
        s.Do("wait 3");
        Assert.StartsWith("scene SMEMTrainingScene", s.Show());
        return s;
    }

    // image/image, the default mode: the cards show their pictures, then the card to find is shown as its picture
    [Fact]
    public void ImageImageModeShowsThePictures()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene SMEMStartupScene SMEM");
            s.Do("click Easy Button");
            s.Do("click Message Panel Button");
            s.Do("wait 3");
            // In the default mode, cards have an empty label and a picture.
            Assert.Contains("searchArea/0 [button] \"\" [image ", s.Show());
            s.Do("click continueButton");
            Assert.Matches("compareButton \\[button\\] \"\" \\[image \\w+", s.Show());
        }
    }

    // SMEM: memorise the cards, find the shown one after a wrong card, then a round all right earns a star; leaving mid-round saves the session as SMEM with the points shown; the next start offers Resume, which shows them again
    [Fact]
    public void FindTheMemorisedCardOnceWrongThenRightAndLeave()
    {
        using (var s = Start("SMEM"))
        {
            var cards = Cards(s.Show());
            s.Do("click continueButton");
            string target = Target(s.Show());
            // The wrong card is any other card: 1 when the target is card 0, otherwise 0.
            int right = cards.IndexOf(target), wrong = right == 0 ? 1 : 0;
            Assert.True(right >= 0);
            s.Do("click searchArea/" + wrong);
            // A wrong card costs 2, so the score goes from 100 to 98.
            Assert.Contains("PointsText \"-2\"", s.Show());
            s.Do("wait 3");
            Assert.Equal("98", Score(s.Show()));
            int rights = FindAll(s, cards);
            string screen = s.Show();
            // Each right click adds 8 to the 98.
            Assert.Equal((98 + 8 * rights).ToString(), Score(screen));
            // A round with a wrong pick earns no star.
            Assert.DoesNotContain("star golden", screen);
            Assert.Contains("SMEMTrainingSceneScript/continueButton [button]", screen);

            cards = Cards(screen);
            s.Do("click continueButton");
            int before = int.Parse(Score(s.Show()));
            rights = FindAll(s, cards);
            Assert.Contains("starsPanel/star golden", s.Show());
            Assert.Equal((before + 8 * rights).ToString(), Score(s.Show()));

            cards = Cards(s.Last);
            s.Do("click continueButton");
            target = Target(s.Show());
            // A wrong pick in the third round, so it is left unfinished.
            s.Do("click searchArea/" + (cards.IndexOf(target) == 0 ? 1 : 0));
            s.Do("wait 3");
            string score = Score(s.Show());
            s.Do("key Escape");
            Assert.StartsWith("scene SMEMStartupScene", s.Show());
            var sessions = SessionsOnServer.Overview("SMEM");
            Assert.Single(sessions);
            // Three results: the two finished rounds and the one left mid-round.
            Assert.Equal(3, (int)sessions[0]["NumResultsOfSession"]);
            Assert.Equal(score, (string)sessions[0]["GamePoints"]);
            Assert.Empty(SessionsOnServer.Overview("CMEM"));
            s.Do("scene SMEMStartupScene SMEM");
            Assert.Contains("Resume Button [button] \"Continue where you stopped\"", s.Show());
            s.Do("click Resume Button");
            s.Do("wait 3");
            Assert.Equal(score, Score(s.Show()));
        }
    }

    // CMEM: a pair with an already seen card that does not match costs points, a matching pair earns them; the session is saved as CMEM; the next start offers Resume
    [Fact]
    public void ClassicPairsOneWrongOneRightAndLeave()
    {
        using (var s = Start("CMEM"))
        {
            var game = UnityEngine.Object.FindObjectOfType<SMEMTrainingSceneScript>();
            // Cards in the pairs game show no label, so the private sprite list tells which cards
            // match; a renamed field breaks this line.
            var names = ((List<UnityEngine.Sprite>)typeof(SMEMTrainingSceneScript).GetField("gamePuzzleSprites", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game)).Select(x => x.name).ToList();
            // Searching from 1 skips card 0: pair is the first card with card 0's picture, other
            // the first with a different one.
            int pair = names.FindIndex(1, n => n == names[0]), other = names.FindIndex(1, n => n != names[0]);
            s.Do("click searchArea/0");
            s.Do("click searchArea/" + other);
            // A mismatch of two cards not seen before costs nothing, so the score stays 100.
            Assert.Equal("100", Score(s.Show()));
            s.Do("click searchArea/0");
            s.Do("wait 3");
            // After the wait, the turned cards are hidden again, so card 0 has no label.
            Assert.Equal("", Cards(s.Show())[0]);
            s.Do("click searchArea/0");
            s.Do("click searchArea/" + other);
            s.Do("wait 3");
            // Now both cards have been seen, so the mismatch costs 2: 100 to 98.
            Assert.Equal("98", Score(s.Show()));
            s.Do("click searchArea/0");
            s.Do("wait 3");
            s.Do("click searchArea/0");
            s.Do("click searchArea/" + pair);
            s.Do("wait 5");
            // A matching pair adds 8: 98 to 106.
            Assert.Equal("106", Score(s.Show()));
            s.Do("key Escape");
            Assert.StartsWith("scene SMEMStartupScene", s.Show());
            Assert.Single(SessionsOnServer.Overview("CMEM"));
            Assert.Empty(SessionsOnServer.Overview("SMEM"));
            s.Do("scene SMEMStartupScene CMEM");
            Assert.Contains("Resume Button [button] \"Continue where you stopped\"", s.Show());

            // SMEM next in the same run: a wrong pick is saved in SMEM's own session, CMEM's stays as it was; the start screen that leaving leads to offers Resume
            string cmemPoints = (string)SessionsOnServer.Overview("CMEM")[0]["GamePoints"];
            s.Do("scene ModuleChoiceScene");
            Open(s, "SMEM");
            var cards = Cards(s.Show());
            s.Do("click continueButton");
            s.Do("click searchArea/" + (cards.IndexOf(Target(s.Show())) == 0 ? 1 : 0));
            s.Do("wait 3");
            string score = Score(s.Show());
            s.Do("key Escape");
            Assert.Equal(score, (string)Assert.Single(SessionsOnServer.Overview("SMEM"))["GamePoints"]);
            Assert.Equal(cmemPoints, (string)Assert.Single(SessionsOnServer.Overview("CMEM"))["GamePoints"]);
            Assert.Contains("Resume Button [button] \"Continue where you stopped\"", s.Show());

            // another patient in the same run gets his own pictures: SMEM starts for him
            s.Do("scene PatientListScene");
            PatientScreensTests.NewPatient(s, "Eva Other", "1961");
            // Open asserts there is no Resume and that the training scene is reached for the new
            // patient.
            Open(s, "SMEM");
        }
    }

    // with Animals unticked in the theme choice, no animal comes among the cards of three rounds (Easy's first level has a dog among its six pictures)
    [Fact]
    public void NoAnimalCardAfterAnimalsUnticked()
    {
        using (var s = Start("SMEM", untickTheme: "0"))
        {
            var seen = new HashSet<string>();
            for (int round = 0; round < 3; round++)
            {
                var cards = Cards(s.Show());
                seen.UnionWith(cards);
                s.Do("click continueButton");
                FindAll(s, cards);
                s.Do("click Message Panel Button");
                s.Do("wait 3");
            }
            // At least four names must be seen, so an empty card list cannot pass the check below.
            Assert.True(seen.Count >= 4, string.Join(" ", seen));
            Assert.Empty(seen.Intersect(new[] { "dog", "cat", "fish", "bird" }));
        }
    }
}
