using System.Linq;
using Xunit;

// VIAT (attention): level choice, clicking the moving items that match the target, points and the saved session.
public class VIATTests
{
    // a locked level shakes and stays; level 1: all matching items clicked and four non-matching (-1 each), each non-matching leaving +2; 4 of 64 wrong (6 %) lies between the level's level-up (5 %) and level-down (10 %) percents: the level stays; the result is saved
    [Fact]
    public void ClickingMatchingItemsAndOneWrongScoresAndSavesTheSession()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VIATSelectLevelScene VIAT");
            // Level 3 is locked: no instruction appears and the level choice stays open.
            s.Do("click Level 3");
            s.Do("wait 2");
            Assert.DoesNotContain("instructionEndButton", s.Show());
            Assert.StartsWith("scene VIATSelectLevelScene", s.Last);
            s.Do("click Level 1");
            s.Do("click instructionEndButton");
            s.Do("wait 2");
            s.Do("click instructionEndButton");
            var items = VIATDataSaver.instance.trainingTask.items;
            // The first four items that do not match become the wrong clicks; every matching item
            // is clicked as well.
            var wrong = Enumerable.Range(0, items.Count).Where(i => !items[i].isTarget).Take(4).ToList();
            for (int i = 0; i < items.Count; i++) if (items[i].isTarget || wrong.Contains(i)) s.Do("click Item" + i);
            // Polls up to 30 times, 5 seconds each (at most 150 seconds), until the grading shows.
            for (int t = 0; t < 30 && !s.Show().Contains("Grading"); t++) s.Do("wait 5");
            // Start 100, plus 2 for every non-matching item, minus 1 for each of the 4 wrong
            // clicks; e.g. 30 non-matching items give 100 + 60 - 4 = 156.
            int score = 100 + 2 * items.Count(x => !x.isTarget) - 4;
            Assert.Contains("Grading", s.Last);
            Assert.Contains("Let us go on at this level.", s.Last);
            // Levels are counted from 0 here, so 0 is level 1: the level stayed.
            Assert.Equal(0, VIATDataSaver.instance.level);
            Assert.Contains("scoreTextLeft \"" + score + " / ", s.Last);

            var sessions = SessionsOnServer.Overview("VIAT");
            Assert.Single(sessions);
            Assert.Equal(score, (int)sessions[0]["GamePoints"]);
        }
    }

    // "to left" switches "to right" off, and the items run to the left; show tells each item's shape, colour and pattern
    [Fact]
    public void ItemsRunToTheLeftWhenChosen()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VIATSelectLevelScene VIAT");
            s.Do("click toLeftCheckbox");
            Assert.Contains("toRightCheckbox [toggle off]", s.Show());
            s.Do("click Level 1");
            s.Do("click instructionEndButton");
            s.Do("wait 2");
            s.Do("click instructionEndButton");
            var item = UnityEngine.GameObject.Find("Item0").transform;
            float x = item.localPosition.x;
            s.Do("wait 1");
            Assert.True(item.localPosition.x < x);
            var first = VIATDataSaver.instance.trainingTask.items[0];
            Assert.Matches("Item0/shape \"\\w+, colour " + first.fillColorIdx + ", " + first.fillType + "\"", s.Show());
        }
    }
}
