/*
 * Drives a therapist through the patient list, the patient and therapist edit screens and the IADL
 * questions, checking the screen text and the stored user data. NewPatient fills the patient edit
 * screen from the list and leaves every check to its caller. Two tests open a second Session with
 * a new data folder after logging out, so what they see there must have come back from the server.
 * The last test reads the patient's language and disease back through edit screens and checks the
 * text look-ups directly.
 */
using System;
using Xunit;

// UserEditScene, PatientEditScene, PatientListScene and IADLScene: the therapist's data, creating and editing patients, the list, the IADL questions.
public class PatientScreensTests
{
    /// <summary>
    /// Starts from a screen that has the new-patient button and fills only name, year and, if
    /// asked, the female toggle.
    /// </summary>
    internal static void NewPatient(Session s, string name, string yob, bool female = false)
    {
        s.Do("click OnNewPatButtonClicked");
        s.Do("type patientNameInputField " + name);
        s.Do("type yOBInputField " + yob);
        if (female) s.Do("click toggleFemale");
        s.Do("click OnContinueButtonClicked");
        s.Do("wait 2");
    }

    // an invalid year of birth is refused; two patients are added, one edited; both listed with the edit kept after leaving and coming back
    [Fact]
    public void TwoPatientsAreAddedAndAnEditIsKept()
    {
        using (var s = LoginTests.LoggedInTherapist(out _))
        {
            // A year with a letter keeps the user in the edit scene with a message.
            NewPatient(s, "Max Muster", "19x5");
            Assert.StartsWith("scene PatientEditScene", s.Show());
            Assert.Contains("Message Text \"Please enter a valid year of birth (four digits).\"", s.Last);
            s.Do("click Message Panel Button");
            // Only the year is typed again; the name stays in its field.
            s.Do("type yOBInputField 1950");
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 2");
            NewPatient(s, "Erika Mustermann", "1960", female: true);

            s.Do("click Patient Max Muster");
            s.Do("click OnEditPatButtonClicked");
            // A new patient who was not marked female starts as male.
            Assert.Contains("toggleMale [toggle on]", s.Show());
            s.Do("type yOBInputField 1948");
            s.Do("click toggleFemale");
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 2");

            // The way out through the module menu and back makes the list be built again, so it
            // shows what was stored.
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 2");
            Assert.StartsWith("scene ModuleChoiceScene", s.Show());
            s.Do("click OnPatientDataButtonClicked");
            s.Do("wait 2");
            string list = s.Show();
            Assert.StartsWith("scene PatientListScene", list);
            // Each list item shows the name, the year of birth and the training state.
            Assert.Contains("PatientListItem(Clone) [button] \"Max Muster (1948), no training yet\"", list);
            Assert.Contains("PatientListItem(Clone) [button] \"Erika Mustermann (1960), no training yet\"", list);
            Assert.Contains("2 patients", list);

            s.Do("click Patient Max Muster");
            s.Do("click OnEditPatButtonClicked");
            string edit = s.Show();
            Assert.Contains("yOBInputField [input] \"1948\"", edit);
            Assert.Contains("toggleFemale [toggle on]", edit);
            Assert.Contains("toggleMale [toggle off]", edit);
        }
    }

    // the eight IADL questions: finishing needs all answers; the score is kept with its date; a new test is refused within three months
    [Fact]
    public void IADLAnswersGiveAScoreThatIsKept()
    {
        using (var s = LoginTests.LoggedInTherapist(out _))
        {
            NewPatient(s, "Max Muster", "1948");
            s.Do("click Patient Max Muster");
            s.Do("click OnIADLButtonClicked");
            s.Do("wait 1");
            // answers 1,2,2,4,2,3,1: question 2 and 3 score no point, the others one
            int[] answers = { 1, 2, 2, 4, 2, 3, 1 };
            // Only seven of the eight questions are answered here.
            for (int q = 0; q < answers.Length; q++) s.Do("click Question " + (q + 1) + "/Answer " + answers[q]);
            // The finish button stays hidden while any question is open.
            Assert.DoesNotContain("finishedButton", s.Show());
            Assert.Contains("footerText \"Please answer all eight questions.\"", s.Last);
            // Answer 2 to question 8 adds one point: the first seven give 5, the total is 6.
            s.Do("click Question 8/Answer 2");
            Assert.Contains("finishedButton [button]", s.Show());
            s.Do("click finishedButton");
            s.Do("wait 2");
            Assert.StartsWith("scene PatientListScene", s.Show());
            // One finished test leaves exactly one stored score.
            Assert.Equal(new[] { 6 }, UserDataSaver.instance.choosenUser.patient.IADLScores.ToArray());

            s.Do("click Patient Max Muster");
            s.Do("click OnIADLButtonClicked");
            s.Do("wait 1");
            // Within three months the IADL button only shows the past scores with their dates, and
            // closing them returns to the list.
            Assert.Contains("Message Text \"IADL scores of Max Muster (born 1948)\\n\\n" + DateTime.Today.ToShortDateString() + ": 6 of 8 points\\n\\nThe test can be repeated three months after the last one.\"", s.Show());
            s.Do("click Message Panel Button");
            s.Do("wait 1");
            Assert.StartsWith("scene PatientListScene", s.Show());
        }
    }

    // the therapist's data: unequal passwords are refused; a change is saved and read back at the next login; a deleted account cannot log in
    [Fact]
    public void TherapistDataIsSavedAndReadBack()
    {
        string email;
        using (var s = LoginTests.LoggedInTherapist(out email))
        {
            s.Do("click OnTherapistButtonClicked");
            s.Do("wait 2");
            // A repeat password unlike the password is refused and the user stays in the edit
            // scene.
            s.Do("type passwordRepeatInputField other123");
            s.Do("click OnContinueButtonClicked");
            Assert.StartsWith("scene UserEditScene", s.Show());
            Assert.Contains("messagePanel/Text Panel/Message Text", s.Last);
            s.Do("click Message Panel Button");
            s.Do("type passwordRepeatInputField unchanged");
            s.Do("type facilityInputField Praxis Berg und Partner");
            s.Do("type therapistCityInputField Bern");
            // The country is chosen by its index in the dropdown.
            s.Do("select countryDropdown 1");
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 2");
            Assert.StartsWith("scene PatientListScene", s.Show());
        }
        // The new Session's own data folder is empty, so the values below come back from the
        // server.
        using (var s = new Session())
        {
            LoginTests.ChooseServerAndVersion(s);
            LoginTests.LogIn(s, email, "secret12");
            s.Do("click OnTherapistButtonClicked");
            s.Do("wait 2");
            string screen = s.Show();
            Assert.Contains("facilityInputField [input] \"Praxis Berg und Partner\"", screen);
            Assert.Contains("therapistCityInputField [input] \"Bern\"", screen);
            Assert.Contains("therapistNameInputField [input] \"Berg\"", screen);
            Assert.Contains("countryDropdown [dropdown] 1 \"Germany\"", screen);

            s.Do("click OnDeleteUserButtonClicked");
            Assert.Contains("Message Text \"Do you really want to delete your account with all its data?\"", s.Show());
            // The first dialog button confirms the deletion and leads to the login scene.
            s.Do("click Button 0");
            s.Do("wait 2");
            Assert.StartsWith("scene LoginScene", s.Show());
            // Logging in with the same data is refused because the account is gone.
            LoginTests.LogIn(s, email, "secret12");
            Assert.StartsWith("scene LoginScene", s.Show());
            Assert.Contains("Message Text \"This e-mail address is not known.\"", s.Last);
        }
    }

    // text look-up rules: a language without a shipped pool reads the en-US texts (a German patient keeps their disease through an
    // unchanged save); a look-up in an area stays in that area; picture markers [[...]] are not shown
    [Fact]
    public void TextsOfAPatientLanguageWithoutPoolAndAreaLookUps()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            // The steps are joined with ';' and split with empty parts removed, so the trailing
            // ';' of each part adds no empty command. The sequence sets disease and speech and
            // saves, saves again without a change, then opens the edit screen for the check.
            string edit = "click Patient Paul Patient;click OnEditPatButtonClicked;", save = "click OnContinueButtonClicked;wait 2;";
            foreach (var step in (edit + "select diseaseDropdown 1;select speechDropdown 1;" + save + edit + save + edit).Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
                s.Do(step);
            // The disease is still set after the unchanged save, and the dropdown lists its
            // choices.
            Assert.Contains("diseaseDropdown [dropdown] 1 \"stroke\" of please choose|stroke|", s.Show());
            Assert.Contains("speechDropdown [dropdown] 1 \"Deutsch\"", s.Last);
            Assert.True(TextParser.Instance.MarkerExistsModule("Exercise8", "APHATrainingScene", "APHAArea1"));
            // Exercise8 is found in APHAArea1 but not in APHAArea4, so a look-up stays in the area
            // it is given.
            Assert.False(TextParser.Instance.MarkerExistsModule("Exercise8", "APHATrainingScene", "APHAArea4"));
            // The [[bread]] marker is removed, while the <b> tags stay in the text.
            Assert.Equal("<b>bread</b>", TextParser.GetScreenText("<b>bread</b>[[bread]]"));
        }
    }
}
