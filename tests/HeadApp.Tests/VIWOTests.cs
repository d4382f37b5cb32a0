using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

// VIWO card games (VIW0 N-back, VIW1 VerbAG, VIW2 VisAG, VIW3 VerbVisAG, VIW4 17 und 4) in VIWOTrainingScene.
public class VIWOTests
{
    static string Bar(string screen) { return Regex.Match(screen, "stepsText \"([^\"]*)\"").Groups[1].Value; }

    static string Score(string screen) { return Regex.Match(screen, "scoreText \"([^\"]*)\"").Groups[1].Value; }

    static VIWODropSlotScript Slot(int i)
    {
        // Single fails when no slot or more than one has the name
        return Object.FindObjectsOfType<VIWODropSlotScript>().Single(d => d.name == "DropSlot" + i);
    }

    static VIWODropSlotScript[] Slots()
    {
        // names compare as strings, so an index into this array matches DropSlotN only while there
        // are fewer than 10 slots
        return Object.FindObjectsOfType<VIWODropSlotScript>().Where(d => d.name.StartsWith("DropSlot")).OrderBy(d => d.name).ToArray();
    }

    static VIWOCardValueAndColor Top(VIWODropSlotScript slot) { return slot.GetTopmostCard().GetCardValueAndColor(); }

    // the slots whose cards show their backs on the screen (VisAG)
    static string[] Shown(string screen)
    {
        // a card back showing marks the slot's card as shown in VisAG
        return Regex.Matches(screen, "(DropSlot\\d+)/cardsPanel/\\w+/Card Back/Back Colour \"back \\w+\"").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
    }

    static Session Start(int game, string bar = "2 / 10", string setting = null)
    {
        var s = LoginTests.TherapistWithPatient();
        s.Do("scene VIWOStartupScene VIW" + game);
        if (setting != null) s.Do(setting);
        s.Do("click Button0");
        s.Do("click Message Panel Button");
        s.Do("click OnInstructionPanelContinueClicked");
        s.Do("wait 3");
        string screen = s.Show();
        Assert.StartsWith("scene VIWOTrainingScene", screen);
        // a run starts at 2 of 10 stars and 100 points unless a setting changes the bar
        Assert.Equal(bar, Bar(screen));
        Assert.Equal("100", Score(screen));
        return s;
    }

    static void Answer(Session s, string click, string bar, string score, float wait = 2)
    {
        s.Do("click " + click);
        // invariant culture keeps "1.5" from being written with a comma
        s.Do("wait " + wait.ToString(System.Globalization.CultureInfo.InvariantCulture));
        string screen = s.Show();
        Assert.Equal(bar, Bar(screen));
        Assert.Equal(score, Score(screen));
    }

    // leaving the game saves the session, which the server holds with the points shown
    static void LeaveAndCheckSaved(Session s, int game)
    {
        // read before leaving, as the saved session has to hold the points last shown
        int score = int.Parse(Score(s.Show()));
        s.Do("key Escape");
        s.Do("wait 2");
        Assert.StartsWith("scene VIWOStartupScene", s.Show());
        var sessions = SessionsOnServer.Overview("VIW" + game);
        Assert.Single(sessions);
        Assert.Equal(score, (int)sessions[0]["GamePoints"]);
    }

    // N-back: a tap on the card that equals the one before earns a star and points, a tap on another card costs them
    [Fact]
    public void NBackTapOnTheRepeatedCardAndOnAnotherOne()
    {
        using (var s = Start(0))
        {
            s.Do("click continueButton");
            bool right = false, wrong = false;
            // at most 30 cards, ending once one right and one wrong tap are made
            for (int i = 0; i < 30 && !(right && wrong); i++)
            {
                s.Do("wait 1.5");
                bool target = Top(Slot(0)).cardType == VIWOCardValueAndColor.CardType.ctTarget;
                // taps only while the button is up and the card is visible, and only for the kind
                // not yet tried
                if (s.Show().Contains("transparentButton [button]") && Slot(0).GetTopmostCard().CardIsCurrentlyVisible && (target ? !right : !wrong))
                {
                    int bar = int.Parse(Bar(s.Last).Split('/')[0]), score = int.Parse(Score(s.Last));
                    // a target adds a star and 2 points, any other card takes a star and 1 point:
                    // 2 / 10 and 100 become 3 / 10 and 102
                    Answer(s, "transparentButton", (target ? bar + 1 : bar - 1) + " / 10", (target ? score + 2 : score - 1).ToString(), 6);
                    if (target) right = true; else wrong = true;
                }
                else
                    Thread.Sleep(2100);
            }
            Assert.True(right && wrong);
            LeaveAndCheckSaved(s, 0);
        }
    }

    // VerbAG: goes on to the next question and returns the stack it asks for (most / fewest points or a suit on top)
    static int AskedStack(Session s)
    {
        s.Do("click continueButton");
        string question = "";
        // the first text may still be an instruction, so it waits up to 30 s for the question
        for (int i = 0; i < 30 && !question.StartsWith("Which stack"); i++)
        {
            s.Do("wait 1");
            question = Regex.Match(s.Show(), "taskdescriptionText \"([^\"]*)\"").Groups[1].Value;
        }
        var tops = Slots().Select(Top).ToList();
        var suits = new[] { "diamonds", "hearts", "spades", "clubs" };
        // on equal points the first stack in slot order is taken
        int asked = question.Contains("most points") ? tops.IndexOf(tops.OrderByDescending(c => c.cardPoints).First())
            : question.Contains("fewest points") ? tops.IndexOf(tops.OrderBy(c => c.cardPoints).First())
            : tops.FindIndex(c => question.Contains(" " + suits[(int)c.cardColor] + " "));
        Assert.True(asked >= 0, question);
        return asked;
    }

    // VerbAG: the stack asked for earns a star and points, another stack costs them; the session holds the two answers, one of them right
    [Fact]
    public void VerbAGPickTheAskedStackThenAnotherOne()
    {
        using (var s = Start(1))
        {
            foreach (bool right in new[] { true, false })
            {
                int asked = AskedStack(s);
                // the next stack, wrapping to 0 after the last
                int pick = right ? asked : (asked + 1) % Slots().Length;
                // a right stack: 2 / 10 to 3 / 10 and 100 + 6 = 106; the wrong one then 3 / 10 to
                // 2 / 10 and 106 - 3 = 103
                if (right) Answer(s, "DropSlot" + pick, "3 / 10", "106");
                else Answer(s, "DropSlot" + pick, "2 / 10", "103");
                s.Do("wait 6");
            }
            LeaveAndCheckSaved(s, 1);
            var session = SessionsOnServer.Overview("VIW1")[0];
            Assert.Equal(2, (int)session["NumResultsOfSession"]);
            // the right answer counts 1.0 and the wrong one 0
            Assert.Equal(1.0, (double)session["SumCorrectPercent"], 3);
        }
    }

    // N-back: waits for a card that repeats the one before (target) or for another one, and taps it
    static void TapNBack(Session s, bool target)
    {
        string score = Score(s.Show());
        // ends once the score changes, that is after one counted tap, or after 60 cards
        for (int i = 0; i < 60 && Score(s.Last) == score; i++)
        {
            s.Do("wait 1.5");
            if (s.Show().Contains("transparentButton [button]") && Slot(0).GetTopmostCard().CardIsCurrentlyVisible && (Top(Slot(0)).cardType == VIWOCardValueAndColor.CardType.ctTarget) == target)
            {
                s.Do("click transparentButton");
                s.Do("wait 2");
                s.Show();
            }
            else
                Thread.Sleep(2100);
        }
    }

    // VerbAG at its first level with 5 stars a level: a wrong stack steps back to N-back, whose taps (right, wrong, right) add to the points shown, each its own result;
    // a VIW4 try after it in the same run stores its own session
    [Fact]
    public void VerbAGStepsBackToNBackWithItsPointsAndAVIW4TryAfterItStoresItsSession()
    {
        // one slider step gives 5 stars a level, so the bar starts at 1 / 5
        using (var s = Start(1, "1 / 5", "select numStarsSlider 1"))
        {
            s.Do("click DropSlot" + (AskedStack(s) + 1) % Slots().Length);
            s.Do("wait 6");
            // a wrong stack costs 3 points: 100 - 3 = 97
            Assert.Equal("97", Score(s.Show()));
            s.Do("click continueButton");
            Assert.Contains("areaText \"N-back\"", s.Show());
            TapNBack(s, true);
            // 97 + 2 = 99; the wrong tap then makes 98 and the last right one 100
            Assert.Equal("99", Score(s.Last));
            TapNBack(s, false);
            TapNBack(s, true);
            Assert.Equal("100", Score(s.Last));
            s.Do("key Escape");
            s.Do("wait 2");
            // one result for each of the four answers, with the points shown
            var session = Assert.Single(SessionsOnServer.Overview("VIW1"));
            Assert.Equal(100, (int)session["GamePoints"]);
            // the wrong VerbAG stack and the three N-back taps
            Assert.Equal(4, (int)session["NumResultsOfSession"]);

            s.Do("scene VIWOStartupScene VIW4");
            s.Do("click Button0");
            s.Do("click Message Panel Button");
            s.Do("click OnInstructionPanelContinueClicked");
            s.Do("wait 3");
            // plays up to 12 games until one ends won, drawing below 17 and stopping at 17 or more
            for (int game = 0; game < 12 && !Regex.IsMatch(s.Last, "DropSlot0/messageText \"\\d+ points: won!"); game++)
            {
                s.Do("click continueButton");
                for (int i = 0; i < 60 && !s.Show().Contains("DropSlot0/messageText"); i++)
                    s.Do(!s.Last.Contains("DropSlot0/nextCardButton [button]") ? "wait 0.5" : Slot(0).SumCardPoints() < 17 ? "click nextCardButton" : "click finishButton");
            }
            // the VIW4 try has a session of its own beside the VIW1 one
            Assert.Single(SessionsOnServer.Overview("VIW4"));
        }
    }

    // waits until the VisAG cards can be clicked and returns the slots whose cards are shown
    static string[] VisAGClickable(Session s)
    {
        // waits up to 15 s for the cards to highlight on mouse-over, the sign that they can be
        // clicked
        for (int i = 0; i < 30 && !Slots().Any(d => d.highlightOnMouseOver); i++)
            s.Do("wait 0.5");
        s.Do("wait 0.6");
        return Shown(s.Show());
    }

    // VisAG: a card shown in the memorised pattern and again earns a star and points, a new card costs them
    [Fact]
    public void VisAGClickACardThatStayedThenANewOne()
    {
        using (var s = Start(2))
        {
            s.Do("wait 2");
            var memorised = Shown(s.Show());
            // the first pattern shows two cards
            Assert.Equal(2, memorised.Length);
            s.Do("click memorizeButton");
            var shown = VisAGClickable(s);
            var stayed = shown.Intersect(memorised).ToArray();
            // exactly one of the memorised cards is shown again
            Assert.Single(stayed);
            // 2 / 10 and 100 become 3 / 10 and 106; the new card then gives 2 / 10 and 103
            Answer(s, stayed[0], "3 / 10", "106");
            // the next round is compared with the cards just shown
            memorised = shown;
            shown = VisAGClickable(s);
            Answer(s, shown.Except(memorised).First(), "2 / 10", "103");
            LeaveAndCheckSaved(s, 2);
        }
    }

    // VerbVisAG: the memorised cards clicked from fewest to most points earn a star and points, the highest first costs them
    [Fact]
    public void VerbVisAGClickTheCardsInOrderThenOutOfOrder()
    {
        using (var s = Start(3))
        {
            foreach (bool right in new[] { true, false })
            {
                for (int i = 0; i < 20 && !s.Show().Contains("memorizeButton [button]"); i++)
                    s.Do("wait 0.5");
                Assert.Contains("from the fewest to the most points", s.Last);
                // only stacks holding a card, fewest points first
                var order = Slots().Where(d => d.NumCardsOnStack > 0).OrderBy(d => Top(d).cardPoints).Select(d => d.name).ToList();
                Assert.Equal(2, order.Count);
                s.Do("click memorizeButton");
                s.Do("wait 1");
                if (right)
                {
                    s.Do("click " + order[0]);
                    // the two cards in order: 100 + 10 = 110 and the bar at 3 / 10
                    Answer(s, order[1], "3 / 10", "110");
                }
                else
                    Answer(s, order[1], "2 / 10", "105");
            }
            LeaveAndCheckSaved(s, 3);
        }
    }

    // 17 und 4: a won game earns a star and points; a lost one at level 1 takes nothing (the game's rule)
    [Fact]
    public void Game17and4WinAndLoseAtLevelOne()
    {
        using (var s = Start(4))
        {
            bool won = false, lost = false;
            for (int game = 0; game < 12 && !(won && lost); game++)
            {
                string result = "";
                int bar = int.Parse(Bar(s.Show()).Split('/')[0]), score = int.Parse(Score(s.Last));
                for (int i = 0; i < 60 && result == ""; i++)
                {
                    string screen = s.Show();
                    result = Regex.Match(screen, "DropSlot0/messageText \"(\\d+ points[^\"]*)\"").Groups[1].Value;
                    if (result != "") break;
                    if (screen.Contains("DropSlot0/nextCardButton [button]"))
                        s.Do(won || Slot(0).SumCardPoints() < 17 ? "click nextCardButton" : "click finishButton");
                    else
                        s.Do("wait 0.5");
                }
                s.Do("wait 2");
                if (result.EndsWith("won!"))
                {
                    won = true;
                    // a win adds a star and 10 points; a loss at level 1 leaves both as they were
                    bar++; score += 10;
                }
                else if (result.EndsWith("lost"))
                    lost = true;
                Assert.Equal(bar + " / 10", Bar(s.Show()));
                Assert.Equal(score.ToString(), Score(s.Last));
                s.Do("click continueButton");
                s.Do("wait 1");
            }
            Assert.True(won && lost);
            LeaveAndCheckSaved(s, 4);
        }
    }

    // a locked level shakes (then the open one jumps) and does not start; the open level starts the training
    [Fact]
    public void LockedLevelDoesNotStart()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VIWOStartupScene VIW4");
            var open = Object.FindObjectsOfType<UnityEngine.UI.Button>().Single(b => b.name == "Button0").transform;
            float y = open.position.y;
            s.Do("click Level 3");
            s.Do("wait 0.1");
            // the open level's button jumps up within 0.1 s and is back in place within 2 s
            Assert.True(open.position.y > y);
            s.Do("wait 2");
            Assert.Equal(y, open.position.y, 3);
            string screen = s.Show();
            Assert.StartsWith("scene VIWOStartupScene", screen);
            Assert.DoesNotContain("Message Panel Button", screen);
            // -1 means no level was taken
            Assert.Equal(-1, VIWODataSaver.instance.level);

            s.Do("click Level 1");
            s.Do("click Message Panel Button");
            s.Do("wait 1");
            Assert.StartsWith("scene VIWOTrainingScene", s.Show());
            // level 1 is stored as 0
            Assert.Equal(0, VIWODataSaver.instance.level);
        }
    }
}
