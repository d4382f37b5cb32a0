using System.Linq;
using Xunit;

// VIME (memory cards): level choice, turning cards that belong to the deck's group, points and the saved session.
public class VIMETests
{
    /// <summary>
    /// A card still on the board (position at or above 0, active, not away) that is, or is not, in
    /// the group of Card(-1).
    /// </summary>
    static VIMECardScript CardOf(bool matching)
    {
        int group = VIMEDataSaver.instance.Card(-1).category;
        // First throws if no such card is left.
        return UnityEngine.Object.FindObjectsOfType<VIMECardScript>().First(c => c.scriptPosIdx >= 0 && c.gameObject.activeInHierarchy
            && c.Card.cardState != VIMECard.CardState.away && (c.Card.category == group) == matching);
    }

    static string Turn(Session s, VIMECardScript card)
    {
        s.Do("hover " + card.name);
        s.Do("click " + card.name);
        // Waits until the turned card has been judged and the score updated.
        s.Do("wait 3");
        return s.Show();
    }

    // a locked level shakes and stays; level 1: turning a seen wrong card again costs a point, each match gives two, after the deck the level is graded and saved
    [Fact]
    public void FindingMatchesAndTurningAWrongCardAgainScoresAndSavesTheSession()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VIMESelectLevelScene VIME");
            s.Do("click Level 3");
            s.Do("wait 2");
            Assert.DoesNotContain("instructionEndButton", s.Show());
            Assert.StartsWith("scene VIMESelectLevelScene", s.Last);
            s.Do("click Level 1");
            s.Do("click instructionEndButton");
            s.Do("wait 2");
            Assert.Contains("scoreTextLeft \"100 / ", s.Show());

            var wrong = CardOf(false);
            // Turning a wrong card the first time costs nothing: the score stays 100.
            Assert.Contains("scoreTextLeft \"100 / ", Turn(s, wrong));
            // This click turns the card back, so the next Turn shows the same card a second time.
            s.Do("click " + wrong.name);
            s.Do("wait 2");
            // Turning a seen wrong card again costs one point: 100 becomes 99.
            Assert.Contains("scoreTextLeft \"99 / ", Turn(s, wrong));
            // A match gives two: 99 becomes 101.
            Assert.Contains("scoreTextLeft \"101 / ", Turn(s, CardOf(true)));
            // Three more matches end the deck: 101 + 3 × 2 = 107, the score shown and saved.
            for (int i = 0; i < 3; i++) Turn(s, CardOf(true));
            Assert.Contains("Grading", s.Show());
            Assert.Contains("scoreTextLeft \"107 / ", s.Last);

            var sessions = SessionsOnServer.Overview("VIME");
            Assert.Single(sessions);
            Assert.Equal(107, (int)sessions[0]["GamePoints"]);
        }
    }

    // level 2 (all levels open for this patient): a wrong card turned again twice is two errors, which the level table sends one level down
    [Fact]
    public void LevelTwoWithTwoErrorsGoesDown()
    {
        using (var s = LoginTests.TherapistWithPatient(openAllLevels: true))
        {
            s.Do("scene VIMESelectLevelScene VIME");
            s.Do("click Level 2");
            s.Do("click instructionEndButton");
            s.Do("wait 2");
            var wrong = CardOf(false);
            Turn(s, wrong);
            // Each pass turns the card back and shows it again, so two passes make the two errors.
            for (int i = 0; i < 2; i++) { s.Do("click " + wrong.name); s.Do("wait 2"); Turn(s, wrong); }
            // At most six matches, stopping as soon as the grading shows.
            for (int i = 0; i < 6 && !s.Show().Contains("Grading"); i++) Turn(s, CardOf(true));
            Assert.Contains("Let us practise the level before.", s.Last);
            // 0 is level 1, one below the level 2 played.
            Assert.Equal(0, VIMEDataSaver.instance.level);
        }
    }
}
