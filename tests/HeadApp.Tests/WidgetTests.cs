using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Widgets as the screens use them: the auto-continue button, a hover text, the points animation.
public class WidgetTests
{
    // waits until a VIAT item has stopped the band with its continue button and that button's stop button (added 0.2 s later); returns the item's name
    static string StoppedItem(Session s)
    {
        // up to 60 s
        for (int t = 0; t < 60; t++)
        {
            // the stop button comes 0.2 s after the continue button, so its match means both are
            // up
            var m = Regex.Match(s.Show(), @"(Item\d+)/itemButton/StopBtn \[button\]");
            if (m.Success) return m.Groups[1].Value;
            s.Do("wait 1");
        }
        throw new Xunit.Sdk.XunitException("no continue button came up");
    }

    // VIAT: the continue button of a stopped item continues by itself after its 5 s; its stop button holds it until clicked
    [Fact]
    public void ContinueButtonContinuesByItselfUnlessStopped()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VIATSelectLevelScene VIAT");
            s.Do("click Level 1");
            s.Do("click instructionEndButton");
            s.Do("wait 2");
            s.Do("click instructionEndButton");
            var items = VIATDataSaver.instance.trainingTask.items;
            // the last item that is not a target
            s.Do("click Item" + Enumerable.Range(0, items.Count).Last(i => !items[i].isTarget));

            string first = StoppedItem(s);
            // at 3 s of its 5 s the continue button is still there
            s.Do("wait 3");
            Assert.Contains(first + "/itemButton [button]", s.Show());
            // by 6 s it has continued by itself and is gone
            s.Do("wait 3");
            Assert.DoesNotContain(first + "/itemButton", s.Show());

            string second = StoppedItem(s);
            // the next stop is at another item
            Assert.NotEqual(first, second);
            s.Do("click " + second + "/itemButton/StopBtn");
            // held: 10 s later the continue button stays and the stop button is gone
            s.Do("wait 10");
            Assert.Contains(second + "/itemButton [button]", s.Show());
            Assert.DoesNotContain("StopBtn", s.Last);
            // only a click lets it go on
            s.Do("click " + second + "/itemButton");
            Assert.DoesNotContain(second + "/itemButton", s.Show());
        }
    }

    // VIPL: an appointment's time balloon, closed by a click, shows while the pointer is over the appointment and hides when it leaves
    [Fact]
    public void AppointmentBalloonShowsOnHover()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VIPLSelectLevelScene VIPL");
            s.Do("click Level 1");
            s.Do("click instructionEndButton");
            s.Do("wait 3");
            var card = UnityEngine.Object.FindObjectsOfType<VIPLTaskPanelScript>()[0];
            // a prefix, as the balloon text may go on after the time
            string balloon = card.name + "/Balloon/BalloonText \"" + card.theTask.taskTimes[0].TaskTime;
            // the balloon shows at the start without any pointer
            Assert.Contains(balloon, s.Show());
            // the click closes it; hovering shows it again
            s.Do("click " + card.name);
            Assert.DoesNotContain(balloon, s.Show());
            s.Do("hover " + card.name);
            Assert.Contains(balloon, s.Show());
            s.Do("leave " + card.name);
            Assert.DoesNotContain(balloon, s.Show());
        }
    }

    // VIME: a match's points fly to the score as "+2"; the score takes them when the flight ends
    [Fact]
    public void PointsFlyToTheScoreBeforeItCounts()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VIMESelectLevelScene VIME");
            s.Do("click Level 1");
            s.Do("click instructionEndButton");
            s.Do("wait 2");
            int group = VIMEDataSaver.instance.Card(-1).category;
            // a card still in play, in the same category as Card(-1), so clicking it makes a match
            var card = UnityEngine.Object.FindObjectsOfType<VIMECardScript>().First(c => c.scriptPosIdx >= 0 && c.gameObject.activeInHierarchy
                && c.Card.cardState != VIMECard.CardState.away && c.Card.category == group);
            // hover first, as a pointer reaches a card before clicking it
            s.Do("hover " + card.name);
            s.Do("click " + card.name);
            s.Do("wait 1.5");
            // at 1.5 s the points are in flight and the score still shows 100
            Assert.Contains("PointsText \"+2\"", s.Show());
            Assert.Contains("scoreTextLeft \"100 / ", s.Last);
            s.Do("wait 3");
            // by 4.5 s the flight is over and the 2 points are counted
            Assert.DoesNotContain("PointsText", s.Show());
            Assert.Contains("scoreTextLeft \"102 / ", s.Last);
        }
    }

    // VIAT: a message's continue button goes on by itself after its time while the patient's auto-continue is on (the default) and waits for a click when it is off
    [Fact]
    public void MessagesContinueByThemselvesOnlyWhenThePatientWantsIt()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VIATSelectLevelScene VIAT");
            s.Do("click Level 1");
            // with auto-continue on, 5 s are too few for the level's message to go on by itself
            s.Do("wait 5");
            Assert.StartsWith("scene VIATSelectLevelScene", s.Show());
            Assert.Contains("instructionEndButton [button]", s.Last);
            s.Do("wait 10");
            // by 15 s it has, and the training's own message is up
            Assert.StartsWith("scene VIATTrainingScene", s.Show());
            Assert.Contains("instructionEndButton [button]", s.Last);
            s.Do("wait 40");
            // that message too goes on within 40 s
            Assert.DoesNotContain("instructionEndButton", s.Show());

            s.Do("scene PatientListScene");
            s.Do("click OnEditPatButtonClicked");
            // turns off auto-continue, which is on by default
            s.Do("click autoContinueToggle");
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 2");
            s.Do("scene VIATSelectLevelScene VIAT");
            s.Do("click Level 1");
            // 30 s later the message still waits, with no stop button, since nothing continues by
            // itself
            s.Do("wait 30");
            Assert.StartsWith("scene VIATTrainingScene", s.Show());
            Assert.Contains("instructionEndButton [button]", s.Last);
            Assert.DoesNotContain("StopBtn", s.Last);
            s.Do("click instructionEndButton");
            Assert.DoesNotContain("instructionEndButton", s.Show());
        }
    }

    // keyboard navigation (EvnorioInputModule): Return presses the selected button of a message, here the gift points' continue
    [Fact]
    public void ReturnPressesTheSelectedButton()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VIATSelectLevelScene VIAT");
            s.Do("click Level 1");
            Assert.StartsWith("scene VIATSelectLevelScene", s.Show());
            // Return alone, without a click, takes the selected continue button
            s.Do("key Return");
            Assert.StartsWith("scene VIATTrainingScene", s.Show());
        }
    }
}
