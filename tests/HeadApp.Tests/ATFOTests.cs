using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// ATFO (find the same): finding the piece that matches the shown picture, as picture or as word, points and the saved session.
public class ATFOTests
{
    // the piece showing the compare frame's picture (as picture or as word), or another one
    static string Piece(string screen, bool matching)
    {
        // A piece matches when its text or its image name equals the compare image's name. First
        // throws if no piece fits.
        string target = Regex.Match(screen, "compareImage \\[image ([^\\]]*)\\]").Groups[1].Value;
        return Regex.Matches(screen, "searchArea/(\\d+) \\[button\\] \"([^\"]*)\" \\[image ([^\\]]*)\\]").Cast<Match>()
            .First(m => (m.Groups[2].Value == target || m.Groups[3].Value == target) == matching).Groups[1].Value;
    }

    // in one aphasia mode: Resume offered once there is a session, a wrong piece (-3, try again), then the right one (+6), then back to the start screen
    static void WrongThenRight(Session s, string mode, string instruction, int points)
    {
        s.Do("scene ATFOStartupScene ATFO");
        // Resume is offered only after a session exists. The first call starts at 100 points, so
        // only later calls, with more than 100, expect it.
        Assert.Equal(points > 100, s.Show().Contains("Resume Button [button] \"Continue where you stopped\""));
        s.Do("click AMode " + mode + " Toggle");
        s.Do("click Easy Button");
        // The message panel does not appear on every start, so it is clicked only when shown.
        if (s.Show().Contains("Message Panel Button")) s.Do("click Message Panel Button");
        s.Do("wait 3");
        Assert.Contains("instructionText \"" + instruction, s.Show());
        Assert.Contains("scoreText \"" + points + "\"", s.Last);
        s.Do("click searchArea/" + Piece(s.Last, false));
        s.Do("wait 1");
        Assert.Contains("instructionText \"Not this one. Try again.\"", s.Show());
        Assert.Contains("scoreText \"" + (points - 3) + "\"", s.Last);
        s.Do("click continueButton");
        s.Do("wait 1");
        s.Do("click searchArea/" + Piece(s.Show(), true));
        s.Do("wait 1");
        Assert.Contains("instructionText \"Right!\"", s.Show());
        // A wrong piece costs 3 and the right one earns 6, so the round ends at points + 3.
        Assert.Contains("scoreText \"" + (points + 3) + "\"", s.Last);
        s.Do("click backButton");
        s.Do("wait 2");
        Assert.StartsWith("scene ATFOStartupScene", s.Show());
    }

    // image/image then word/image: each a wrong piece then the right one; both answers saved in one session; then a wrong piece at medium, where Resume shows the stored score and goes on after a new login;
    // there five stars a level, five right pieces pass medium level 1: back, Resume opens level 2, in the same login and after a new one; a piece found after three wrong ones there goes back to level 1, where Resume goes on after a new login
    [Fact]
    public void FindingTheMatchingPieceWrongThenRightInImageAndWordModesIsScoredAndSaved()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            WrongThenRight(s, "ImageImage", "Find the picture that matches the picture", 100);
            // 100 − 3 + 6 = 103 after the first mode.
            WrongThenRight(s, "WordImage", "Find the word that matches the picture", 103);
            var sessions = SessionsOnServer.Overview("ATFO");
            Assert.Single(sessions);
            // 103 − 3 + 6 = 106, with both answers kept in one session.
            Assert.Equal(106, (int)sessions[0]["GamePoints"]);
            Assert.Equal(2, (int)sessions[0]["NumResultsOfSession"]);

            s.Do("scene ATFOStartupScene ATFO");
            s.Do("click Medium Button");
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 3");
            Assert.Contains("showLevelText \"Difficulty 2, level 1\"", s.Show());
            s.Do("click searchArea/" + Piece(s.Last, false));
            s.Do("wait 1");
            s.Do("click backButton");
            s.Do("wait 2");
            // the score shown on return is the stored one, with the open task's wrong piece
            s.Do("scene ATFOStartupScene ATFO");
            s.Do("click Resume Button");
            s.Do("wait 3");
            // The score shown after Resume equals the stored GamePoints, including the open task's
            // wrong piece.
            Assert.Contains("scoreText \"" + (int)SessionsOnServer.Overview("ATFO")[0]["GamePoints"] + "\"", s.Show());
            s.Do("click backButton");
            s.Do("wait 2");
        }
        using (var s = LoginTests.LogInAgainWithPatient())
        {
            s.Do("scene ATFOStartupScene ATFO");
            s.Do("select numStarsSlider 1");
            s.Do("click Resume Button");
            s.Do("wait 3");
            Assert.Contains("showLevelText \"Difficulty 2, level 1\"", s.Show());
            for (int i = 0; i < 5; i++)
            {
                // From the second piece on, the continue button has to be clicked before the next
                // piece can be chosen.
                if (i > 0) s.Do("click continueButton");
                s.Do("wait 1");
                s.Do("click searchArea/" + Piece(s.Show(), true));
                s.Do("wait 1");
            }
            Assert.Contains("Message Text \"100 % right, you have 147 points.\\n\\nWell done! More pictures now.\"", s.Show());
            s.Do("click backButton");
            s.Do("wait 2");
            int results = (int)SessionsOnServer.Overview("ATFO")[0]["NumResultsOfSession"];
            s.Do("scene ATFOStartupScene ATFO");
            s.Do("click Resume Button");
            s.Do("wait 3");
            Assert.Contains("showLevelText \"Difficulty 2, level 2\"", s.Show());
            s.Do("click backButton");
            s.Do("wait 2");
            // Resuming and leaving without answering adds no result.
            Assert.Equal(results, (int)SessionsOnServer.Overview("ATFO")[0]["NumResultsOfSession"]);
        }
        using (var s = LoginTests.LogInAgainWithPatient())
        {
            s.Do("scene ATFOStartupScene ATFO");
            s.Do("click Resume Button");
            s.Do("wait 3");
            Assert.Contains("showLevelText \"Difficulty 2, level 2\"", s.Show());
            for (int i = 0; i < 3; i++)
            {
                s.Do("click searchArea/" + Piece(s.Show(), false));
                s.Do("wait 1");
                s.Do("click continueButton");
            }
            s.Do("click searchArea/" + Piece(s.Show(), true));
            s.Do("wait 1");
            // A piece found only after three wrong ones sends the game to the easier level.
            Assert.Contains("\\n\\nThe next level is easier.\"", s.Show());
            s.Do("click backButton");
            s.Do("wait 2");
        }
        using (var s = LoginTests.LogInAgainWithPatient())
        {
            s.Do("scene ATFOStartupScene ATFO");
            s.Do("click Resume Button");
            s.Do("wait 3");
            Assert.Contains("showLevelText \"Difficulty 2, level 1\"", s.Show());
        }
    }
}
