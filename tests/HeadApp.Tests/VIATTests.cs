using System.Linq;
using Xunit;

// VIAT (attention): level choice, clicking the moving items that match the target, points and the saved session.
public class VIATTests
{
    // a locked level shakes and stays; level 1: all matching items clicked and one non-matching (-1), each non-matching leaving +2; the level is graded and saved
    [Fact]
    public void ClickingMatchingItemsAndOneWrongScoresAndSavesTheSession()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VIATSelectLevelScene VIAT");
            s.Do("click Level 3");
            s.Do("wait 2");
            Assert.DoesNotContain("instructionEndButton", s.Show());
            Assert.StartsWith("scene VIATSelectLevelScene", s.Last);
            s.Do("click Level 1");
            s.Do("click instructionEndButton");
            s.Do("wait 2");
            s.Do("click instructionEndButton");
            var items = VIATDataSaver.instance.trainingTask.items;
            int wrong = Enumerable.Range(0, items.Count).First(i => !items[i].isTarget);
            for (int i = 0; i < items.Count; i++) if (items[i].isTarget || i == wrong) s.Do("click Item" + i);
            for (int t = 0; t < 30 && !s.Show().Contains("Grading"); t++) s.Do("wait 5");
            int score = 100 + 2 * items.Count(x => !x.isTarget) - 1;
            Assert.Contains("Grading", s.Last);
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
