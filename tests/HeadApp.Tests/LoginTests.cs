/*
 * Drives the login scene through a Session by sending it text commands ("click", "type", "key",
 * "wait") and checking the screen text that Show returns. Every flow starts with
 * ChooseServerAndVersion. Register and LogIn build on it, and LoggedInTherapist and
 * TherapistWithPatient hand a ready Session to the other test classes. A new Session given an
 * earlier DataDir acts as a restart of the program. HeadAppServer can have state set on it and can
 * report the requests it recorded, and LogInAgainWithPatient reads the static
 * UserDataSaver.instance, so it needs a login earlier in the same process.
 */
using System;
using Xunit;

// LoginScene: the start of the program, registering a therapist, logging in and out.
public class LoginTests
{
    // points the program at the server stand-in and picks the Pro version, as a new user does
    internal static void ChooseServerAndVersion(Session s)
    {
        // The server is switched to the local address before the version is chosen; Register and
        // every test call this first on a fresh Session.
        s.Do("click OnChangeServerButtonClicked");
        s.Do("type serverAddressInputField 127.0.0.1");
        s.Do("click OnChangeServerOKButtonClicked");
        s.Do("click OnProVersionClicked");
        s.Do("click YesImSureClicked");
    }

    internal static string NewEmail() { return "thera" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.org"; }

    // registers a therapist; the program goes on to the patient list
    internal static void Register(Session s, string email, string password = "secret12")
    {
        // Register chooses the server itself, so it must be given a Session that has not done so
        // yet.
        ChooseServerAndVersion(s);
        s.Do("click OnRegisterButtonClicked");
        s.Do("type emailInputField " + email);
        s.Do("type passwordInputField " + password);
        s.Do("type passwordRepeatInputField " + password);
        s.Do("type therapistFirstnameInputField Anna");
        s.Do("type therapistNameInputField Berg");
        s.Do("type facilityInputField Praxis Berg");
        // The toggle name is used exactly as the scene spells it.
        s.Do("click acceptToogle");
        s.Do("click OnContinueButtonClicked");
    }

    /// <summary>
    /// LogIn does not choose the server; callers run ChooseServerAndVersion first.
    /// </summary>
    internal static void LogIn(Session s, string email, string password, bool rememberMe = false)
    {
        s.Do("type emailInputField " + email);
        s.Do("type passwordInputField " + password);
        // Clicking flips the checkbox, so it is clicked only when rememberMe is asked for and
        // never clicked twice.
        if (rememberMe) s.Do("click rememberMeCheckbox");
        s.Do("click OnLoginButtonClickedUI");
    }

    // a registered therapist, logged in, on the patient list
    internal static Session LoggedInTherapist(out string email)
    {
        email = NewEmail();
        var s = new Session();
        Register(s, email);
        // Checking the scene here makes a failed registration show up in the helper rather than in
        // the later steps of the caller.
        Assert.StartsWith("scene PatientListScene", s.Show());
        return s;
    }

    // a registered therapist who has just created a patient (the chosen patient), back on the patient list
    internal static Session TherapistWithPatient(int yearOfBirth = 1950, bool openAllLevels = false)
    {
        // The email is dropped, but the password stays Register's default "secret12", which
        // LogInAgainWithPatient relies on.
        var s = LoggedInTherapist(out _);
        s.Do("click OnNewPatButtonClicked");
        s.Do("type patientNameInputField Paul Patient");
        s.Do("type yOBInputField " + yearOfBirth);
        if (openAllLevels) s.Do("click canOpenAllLevelsToggle");
        s.Do("click acceptGDPRToogle");
        s.Do("click OnContinueButtonClicked");
        // The patient list takes a moment to load after saving, so the test waits before reading
        // the scene.
        s.Do("wait 2");
        Assert.StartsWith("scene PatientListScene", s.Show());
        return s;
    }

    // the program started anew: the therapist logged in so far logs in again and chooses the patient Paul Patient
    internal static Session LogInAgainWithPatient()
    {
        // This reads the user left in the static UserDataSaver by an earlier Session in this
        // process, so it fails if nothing has logged in yet.
        string email = UserDataSaver.instance.loggedinUser.userEmail;
        var s = new Session();
        ChooseServerAndVersion(s);
        LogIn(s, email, "secret12");
        s.Do("wait 2");
        // The patient is picked by the name that TherapistWithPatient typed.
        s.Do("click Patient Paul Patient");
        return s;
    }

    [Fact]
    public void StartShowsTheLoginScreenAndAnEmptyEmailIsRefused()
    {
        using (var s = new Session())
        {
            ChooseServerAndVersion(s);
            string screen = s.Show();
            Assert.StartsWith("scene LoginScene", screen);
            Assert.Contains("emailInputField [input]", screen);
            Assert.Contains("passwordInputField [input]", screen);
            // The therapist login screen has no patient-ID field.
            Assert.DoesNotContain("patIDInputField", screen);
            Assert.Contains("rememberMeCheckbox [toggle", screen);
            Assert.Contains("OnLoginButtonClickedUI [button]", screen);
            Assert.Contains("API-Server: 127.0.0.1", screen);

            s.Do("type emailInputField someone@example.org");
            Assert.Contains("emailInputField [input] \"someone@example.org\"", s.Show());

            // Typing with no text empties the field, so the login that follows is refused with the
            // empty-address message.
            s.Do("type emailInputField");
            s.Do("click OnLoginButtonClickedUI");
            Assert.Contains("Please enter your e-mail address.", s.Show());
        }
    }

    [Fact]
    public void RegisteringATherapistLogsIn()
    {
        // The loggedinUser held in UserDataSaver must match the address just registered.
        using (var s = LoggedInTherapist(out string email))
            Assert.Equal(email, UserDataSaver.instance.loggedinUser.userEmail);
    }

    // the password's key sent to the server is salted with the e-mail address: the same password gives two users different keys
    [Fact]
    public void TheSamePasswordGivesTwoUsersDifferentKeys()
    {
        // Each key comes from a fresh HA_User serialised with LitJson, reading the UserPassSASL
        // field. Only the e-mail differs between the two calls.
        Func<string, string> key = email =>
        {
            var user = new HA_User(HA_UserKind.ukTherapist);
            user.SetUserEmail(email);
            user.SetUserPassword("secret12");
            return (string)LitJson.JsonMapper.ToObject(LitJson.JsonMapper.ToJson(user))["UserPassSASL"];
        };
        Assert.NotEqual(key("anna@example.org"), key("bert@example.org"));
    }

    // a registration first sent without the facility, then completed, logs the new therapist in, remembered at the next start
    [Fact]
    public void RegisteringAfterAMissingFacilityLogsIn()
    {
        using (var s = new Session())
        {
            ChooseServerAndVersion(s);
            s.Do("click OnRegisterButtonClicked");
            s.Do("type emailInputField " + NewEmail());
            s.Do("type passwordInputField secret12");
            s.Do("type passwordRepeatInputField secret12");
            s.Do("type therapistFirstnameInputField Anna");
            s.Do("type therapistNameInputField Berg");
            s.Do("click acceptToogle");
            // The facility field was left empty, so this continue is refused.
            s.Do("click OnContinueButtonClicked");
            Assert.Contains("Please enter at least your first name, your name and your facility.", s.Show());
            // The message panel has to be dismissed before the form can be edited again.
            s.Do("click Message Panel Button");
            s.Do("type facilityInputField Praxis Berg");
            s.Do("click OnContinueButtonClicked");
            Assert.StartsWith("scene PatientListScene", s.Show());
            // The second Session reuses the same data folder. It starts on the patient list with
            // no login steps, which shows the login was stored.
            using (var again = new Session(s.DataDir))
                Assert.StartsWith("scene PatientListScene", again.Show());
        }
    }

    [Fact]
    public void LoginWithPasswordAndRememberMeLogsInAgainAtTheNextStart()
    {
        string email;
        // The empty using body only disposes the session that registered; just the email is kept.
        using (LoggedInTherapist(out email)) { }
        using (var s = new Session())
        {
            ChooseServerAndVersion(s);
            LogIn(s, email, "secret12", rememberMe: true);
            Assert.StartsWith("scene PatientListScene", s.Show());
            using (var again = new Session(s.DataDir))
                Assert.StartsWith("scene PatientListScene", again.Show());
        }
    }

    [Fact]
    public void WrongPasswordAndUnknownEmailShowTheirMessages()
    {
        string email;
        using (LoggedInTherapist(out email)) { }
        using (var s = new Session())
        {
            ChooseServerAndVersion(s);
            LogIn(s, email, "wrongpw1");
            string screen = s.Show();
            Assert.StartsWith("scene LoginScene", screen);
            Assert.Contains("The password is wrong.", screen);

            // The same Session is reused after the failed login, so the retyped fields replace the
            // earlier values.
            LogIn(s, NewEmail(), "secret12");
            screen = s.Show();
            Assert.StartsWith("scene LoginScene", screen);
            Assert.Contains("This e-mail address is not known.", screen);
        }
    }

    // a login whose e-mail confirmation is due shows the confirmation panel; resending the mail reaches the server
    [Fact]
    public void ADueEmailConfirmationCanBeResent()
    {
        string email;
        using (LoggedInTherapist(out email)) { }
        // The confirmation deadline is set a day in the past, so the next login finds it due.
        HeadAppServer.SetEmailConfirmDue(email, DateTime.Now.AddDays(-1));
        using (var s = new Session())
        {
            ChooseServerAndVersion(s);
            LogIn(s, email, "secret12");
            Assert.Contains("emailRetypeInputField [input] \"" + email + "\"", s.Show());
            s.Do("click OnResendEmailButton");
            // The server must have recorded a mail to this address with the verification subject.
            Assert.Contains(HeadAppServer.Recorded("mail"), m => (string)m["To"] == email && (string)m["Subject"] == "e-mail verification");
        }
    }
}
