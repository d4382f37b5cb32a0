using System.Collections.Generic;
using System.Linq;
using Xunit;

// VIPL (day planning): level choice, dragging appointments into day slots, points and the saved session.
public class VIPLTests
{
    /// <summary>
    /// True when the card's first time string has an 'X' at any index from START_OF_DAYTIME[slot]
    /// up to, but not including, START_OF_DAYTIME[slot + 1].
    /// </summary>
    static bool Fits(VIPLTaskPanelScript card, int slot)
    {
        string ox = card.theTask.taskTimes[0].timeOX;
        for (int i = VIPLConst.START_OF_DAYTIME[slot]; i < VIPLConst.START_OF_DAYTIME[slot + 1]; i++) if (ox[i] == 'X') return true;
        return false;
    }

    /// <summary>
    /// All orders of the items; four items give 4! = 24 orders. Items are removed by value, so they
    /// must be distinct; an empty array yields one empty order.
    /// </summary>
    static IEnumerable<int[]> Permutations(int[] items)
    {
        if (items.Length == 0) { yield return items; yield break; }
        foreach (var first in items)
            foreach (var rest in Permutations(items.Where(x => x != first).ToArray()))
                yield return new[] { first }.Concat(rest).ToArray();
    }

    // a locked level shakes and stays; level 1: one day planned with right and wrong appointments, points shown and saved; the trial again all right counts once of the level's 4 repeats and stays; the next trial's new tasks are planned on a cleared board
    [Fact]
    public void PlanningADayGivesPointsForRightAndTakesForWrongSlotsAndIsSaved()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VIPLSelectLevelScene VIPL");
            s.Do("click durationToggle");
            s.Do("select durationSlider 4");
            Assert.Contains("durationSlider [slider] 4", s.Show());
            s.Do("click Level 3");
            s.Do("wait 2");
            Assert.DoesNotContain("instructionEndButton", s.Show());
            Assert.StartsWith("scene VIPLSelectLevelScene", s.Last);
            s.Do("click Level 1");
            s.Do("click instructionEndButton");
            s.Do("wait 3");
            Assert.Contains("scoreTextLeft \"100 / ", s.Show());
            // Nothing is saved before the first day has been checked.
            Assert.Empty(SessionsOnServer.Overview("VIPL"));

            var cards = UnityEngine.Object.FindObjectsOfType<VIPLTaskPanelScript>().ToList();
            Assert.Equal(4, cards.Count);
            // An order with at least one right and one wrong slot, so both gain and loss are
            // scored; First throws if none exists.
            var slots = Permutations(new[] { 0, 1, 2, 3 }).First(p =>
            {
                int right = Enumerable.Range(0, 4).Count(i => Fits(cards[i], p[i]));
                return right > 0 && right < 4;
            });
            int numRight = Enumerable.Range(0, 4).Count(i => Fits(cards[i], slots[i]));
            for (int i = 0; i < 4; i++) s.Do("drag " + cards[i].name + " Tasks Slot Panel " + slots[i]);
            s.Do("click rightContinueButton");
            s.Do("wait 3");
            // 4 points per right slot, minus 2 per wrong one; e.g. 2 right give 8 - 4 = 4, so the
            // score is 104.
            int points = 4 * numRight - 2 * (4 - numRight);
            Assert.Contains("scoreTextLeft \"" + (100 + points) + " / ", s.Show());

            var sessions = SessionsOnServer.Overview("VIPL");
            Assert.Single(sessions);
            Assert.Equal(100 + points, (int)sessions[0]["GamePoints"]);

            // Continue repeats the same trial; this time every card goes to a slot it fits.
            s.Do("click rightContinueButton");
            s.Do("wait 3");
            cards = UnityEngine.Object.FindObjectsOfType<VIPLTaskPanelScript>().ToList();
            slots = Permutations(new[] { 0, 1, 2, 3 }).First(p => Enumerable.Range(0, 4).All(i => Fits(cards[i], p[i])));
            for (int i = 0; i < 4; i++) s.Do("drag " + cards[i].name + " Tasks Slot Panel " + slots[i]);
            s.Do("click rightContinueButton");
            s.Do("wait 3");
            Assert.Contains("feedbackText0 \"Well done! Let us plan another day at this level.\"", s.Show());
            Assert.Equal(0, VIPLDataSaver.instance.level);
            // The all-right repeat is counted once toward the level's finished trials.
            Assert.Equal(1, (int)SessionsOnServer.Post("api/getVIPLTrainingContinueData")["FinishedLevel"][0]);

            // the good trial is followed by a new set of tasks: only its four cards are on the board, and they can be planned
            s.Do("click rightContinueButton");
            s.Do("wait 3");
            cards = UnityEngine.Object.FindObjectsOfType<VIPLTaskPanelScript>().ToList();
            // Only the new trial's four cards are on the board; none from the earlier trial
            // remain.
            Assert.Equal(4, cards.Count);
            slots = Permutations(new[] { 0, 1, 2, 3 }).First(p => Enumerable.Range(0, 4).All(i => Fits(cards[i], p[i])));
            for (int i = 0; i < 4; i++) s.Do("drag " + cards[i].name + " Tasks Slot Panel " + slots[i]);
            s.Do("click rightContinueButton");
            s.Do("wait 3");
            // Each all-right day gives 4 × 4 = 16, and two such days have been planned since the
            // first trial.
            Assert.Contains("scoreTextLeft \"" + (100 + points + 2 * 16) + " / ", s.Show());
        }
    }

    // from level 5 the hours are slots (here level 7): a card dropped on the hour slot the user sees lands in that hour, and dragged on from there lands in another hour
    [Fact]
    public void ACardDroppedOnAnHourLandsInThatHour()
    {
        using (var s = LoginTests.TherapistWithPatient(openAllLevels: true))
        {
            s.Do("scene VIPLSelectLevelScene VIPL");
            s.Do("click Level 7");
            s.Do("click instructionEndButton");
            s.Do("wait 3");
            var card = UnityEngine.Object.FindObjectsOfType<VIPLTaskPanelScript>().First();
            var places = UnityEngine.Object.FindObjectsOfType<VIPLPlaceholderHelper>().Where(p => !string.IsNullOrEmpty(p.timeOX)).ToList();   // the hour slots
            // The first hour from 1 to 12 that some hour slot marks with 'X'.
            int hour = Enumerable.Range(1, 12).First(h => places.Any(p => p.timeOX[h] == 'X'));
            s.Do("drag " + card.name + " Tasks Slot Panel " + hour);
            Assert.Equal('X', places.Single(p => p.AttachedTask == card.theTask).timeOX[hour]);
            // Hours hour + 2 through 12, so the card moves at least two hours on; e.g. hour 3
            // searches 5 to 12. For hour 12 the count is negative and Range throws.
            int later = Enumerable.Range(hour + 2, 11 - hour).First(h => places.Any(p => p.timeOX[h] == 'X'));
            s.Do("drag " + card.name + " Tasks Slot Panel " + later);
            Assert.Equal('X', places.Single(p => p.AttachedTask == card.theTask).timeOX[later]);
        }
    }
}
