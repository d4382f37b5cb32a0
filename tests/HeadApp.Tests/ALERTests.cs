using System.Reflection;
using System.Threading;
using Xunit;

// ALER (alertness): the rehearsal round, then reacting to relevant stimuli and once to an irrelevant one, the result and the saved session.
public class ALERTests
{
    /// <summary>
    /// Reads a private instance field of the scene's ALERTrainingSceneScript by reflection. If the
    /// field is renamed, GetField returns null and the read fails.
    /// </summary>
    static T Field<T>(string name)
    {
        var script = UnityEngine.Object.FindObjectOfType<ALERTrainingSceneScript>();
        return (T)typeof(ALERTrainingSceneScript).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(script);
    }

    // plays a rehearsal and a level: clicks each relevant card as it appears, not one that flips away (in the rehearsal after a human pause, as its reaction times set the pace), the first irrelevant one if asked
    static string PlayLevel(Session s, bool clickOneIrrelevant)
    {
        string handled = "";
        // The 2000-step cap stops a level that never shows its "% right" result from looping for
        // ever; the caller's assert on the returned text then fails.
        for (int t = 0; t < 2000 && !s.Show().Contains("% right"); t++)
        {
            if (s.Last.Contains("rightGameContinueButton")) { s.Do("click rightGameContinueButton"); continue; }
            var result = Field<HA_ALER_Result>("currentResult");
            bool rehearsal = Field<bool>("rehearsalMode");
            // The rehearsal flag is part of the key, so a stimulus number already handled in the
            // rehearsal is not skipped in the level.
            string id = rehearsal + "/" + result.currentStimNo;
            var state = Field<ALERTrainingSceneScript.TrainingState>("currentTrainingState");
            bool appearing = state >= ALERTrainingSceneScript.TrainingState.TS_Start_of_Stim_Appearance && state <= ALERTrainingSceneScript.TrainingState.TS_Stim_Full_Visible;
            // Each stimulus is handled once, and only while its card is appearing or fully
            // visible.
            if (!s.Last.Contains("Stimulus \"Card0") || !appearing || id == handled) { s.Do("wait 0.1"); continue; }
            handled = id;
            bool irrelevant = result.CurrentStim.isIrrelevant;
            // Irrelevant cards are never clicked in the rehearsal, and in the level only when
            // asked. The id is already marked as handled, so the card is not looked at again.
            if (irrelevant && (rehearsal || !clickOneIrrelevant)) continue;
            s.Do("wait 0.3");
            if (rehearsal) Thread.Sleep(600);
            s.Do("click playArea");
            // Clearing the flag leaves every later irrelevant card unclicked, so exactly one
            // reaction to an irrelevant card is counted.
            if (irrelevant) clickOneIrrelevant = false;
        }
        return s.Last;
    }

    // Easy: level 1 (every card relevant) all in time moves up; level 2 (only red is relevant) with one reaction to a non-red card costs half a card's points; leaving saves both; the next start offers Resume at level 3, which level 2 opened, after a new login too
    [Fact]
    public void RehearsalThenReactingToRelevantAndOneIrrelevantStimulusGivesTheResultAndSavesTheSession()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene ALERStartupScene ALER");
            // There is no session yet, so Resume must not be offered.
            Assert.DoesNotContain("Resume", s.Show());
            s.Do("select numStimSlider 2");
            s.Do("click Easy Button");
            s.Do("click Message Panel Button");
            s.Do("wait 3");
            Assert.Contains("Rehearsal", s.Show());
            Assert.Contains("\"100 % right, you have 200 points.", PlayLevel(s, false));
            s.Do("wait 2");
            s.Do("click rightGameContinueButton");
            s.Do("wait 1");
            Assert.Contains("\"90 % right, you have 302 points.", PlayLevel(s, true));
            s.Do("click leftGameBackButton");
            s.Do("wait 2");
            Assert.StartsWith("scene ALERStartupScene", s.Show());

            var sessions = SessionsOnServer.Overview("ALER");
            Assert.Single(sessions);
            Assert.Equal(302, (int)sessions[0]["GamePoints"]);
            Assert.Equal(2, (int)sessions[0]["NumResultsOfSession"]);
            s.Do("scene ALERStartupScene ALER");
            Assert.Contains("Resume Button [button] \"Continue where you stopped\"", s.Show());
            s.Do("click Resume Button");
            s.Do("wait 3");
            Assert.Contains("React only when a card shows one object.", s.Show());
            s.Do("click leftGameBackButton");
            s.Do("wait 2");
            // Resuming and leaving without playing adds no result to the session.
            Assert.Equal(2, (int)SessionsOnServer.Overview("ALER")[0]["NumResultsOfSession"]);
        }
        using (var s = LoginTests.LogInAgainWithPatient())
        {
            s.Do("scene ALERStartupScene ALER");
            s.Do("click Resume Button");
            s.Do("wait 3");
            Assert.Contains("React only when a card shows one object.", s.Show());
        }
    }
}
