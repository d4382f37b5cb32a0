/*
 * Drives a therapist session through the MEMO screens by typed commands and checks what the screen
 * text and the server's stored sessions show. WithAlbum builds the shared starting point: a
 * logged-in therapist with a patient, plus one saved three-photo album whose photo IDs are read
 * off the screen. StartTraining then opens that album's training, and each training test checks
 * its scores and the single session that OnlySession reads back. Each test opens its own Session
 * in a using block, and the Sessions run one after another.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// MEMO: albums of the user's own photos, the album editor and the trainings on them.
public class MEMOTests
{
    /// <summary>
    /// The order matches the photo order in WithAlbum, so an index here also indexes the photo IDs;
    /// FindImageByTitleOnceWrong maps a shown title back to its photo this way.
    /// </summary>
    static readonly string[] Titles = { "Red house", "Green garden", "Blue boat" };

    /// <summary>
    /// Writes a 64×48 picture of one colour into the session's data folder and returns its path, so
    /// the three photos differ only by colour and file format.
    /// </summary>
    static string Photo(Session s, string name, Color colour, ImageFormat format)
    {
        string path = Path.Combine(s.DataDir, name);
        using (var bmp = new Bitmap(64, 48))
        {
            using (var g = Graphics.FromImage(bmp)) g.Clear(colour);
            bmp.Save(path, format);
        }
        return path;
    }

    /// <summary>
    /// Takes the word characters after "MEMO photo" in the photoImage line; if the line is missing,
    /// the failed match yields an empty string rather than an exception.
    /// </summary>
    static string PhotoId(string screen) { return Regex.Match(screen, "photoImage \\[image MEMO photo (\\w+)\\]").Groups[1].Value; }

    // a therapist with a patient creates the album "Holiday 2026" (for this patient, or for all) with three photos (a question on the first) and all trainings on; returns the photo IDs
    static Session WithAlbum(out List<string> ids, bool forAllPatients = false)
    {
        // The album is built through the editor screens as a user would: description, then photos,
        // then the training toggles.
        var s = LoginTests.TherapistWithPatient();
        s.Do("scene MEMOStartupScene");
        s.Do("wait 2");
        s.Do("click OnEditModeButtonClicked");
        s.Do("click OnNewButtonClicked");
        s.Do("wait 2");
        s.Do("type ifTitle Holiday 2026");
        s.Do("type ifDescription Our summer trip");
        if (forAllPatients) s.Do("click tglForAllPat");
        s.Do("click OnEditImagesButtonClicked");
        s.Do("wait 2");
        var colours = new[] { Color.Red, Color.Green, Color.Blue };
        ids = new List<string>();
        // Photo 0 is a red JPEG, photo 1 a green PNG and photo 2 a blue JPEG, so both file formats
        // are loaded through the picture button.
        for (int i = 0; i < 3; i++)
        {
            // The first photo tab is there when the photo editor opens; each further photo needs a
            // tab added first.
            if (i > 0) s.Do("click OnAddImageButtonClicked");
            s.Do("file " + Photo(s, "photo" + i + (i == 1 ? ".png" : ".jpg"), colours[i], i == 1 ? ImageFormat.Png : ImageFormat.Jpeg));
            s.Do("click OnLoadPictureButtonClicked");
            s.Do("type descriptionHeadlineInputField " + Titles[i]);
            if (i == 0)
            {
                s.Do("type imageDescriptionInputField The house at the lake");
                s.Do("type Question Row/questionInputField What colour is the house?");
                s.Do("type Answer 0/questionInputField Red");
                s.Do("type Answer 1/questionInputField Blue");
            }
            // The ID is read after each photo is loaded, so ids[i] belongs to Titles[i] and to the
            // i-th photo.
            ids.Add(PhotoId(s.Show()));
        }
        // The first save is expected to stop with this message; the two clicks on Button Panel
        // 0/Button 0 answer the dialogs that follow before the album description is shown again.
        s.Do("click OnSaveButtonClicked");
        s.Do("wait 1");
        Assert.Contains("Message Text \"Question 1 of photo 2 has no text.\"", s.Show());
        s.Do("click Button Panel 0/Button 0");
        s.Do("wait 1");
        s.Do("click Button Panel 0/Button 0");
        s.Do("wait 2");
        // The toggles are switched on the album description, and the second save stores the album
        // with them.
        foreach (var t in new[] { "FindImageByTitle", "FindTitleByImage", "SortImages", "AskEasyQuestions", "AskAllQuestions" })
            s.Do("click " + t + " Toggle");
        s.Do("click OnSaveButtonClicked");
        s.Do("wait 2");
        return s;
    }

    /// <summary>
    /// Reads the signed number in scoreTextLeft; an empty string means no score line was on the
    /// screen.
    /// </summary>
    static string Score(string screen) { return Regex.Match(screen, "scoreTextLeft \"(-?\\d+)\"").Groups[1].Value; }

    // opens the album's training screen (after the first start's gift points) with one round per task
    static void StartTraining(Session s)
    {
        // The first training start grants 100 gift points, so every score below is this 100 plus
        // or minus the task points, e.g. 106 = 100 + 6.
        s.Do("click MEMO Collection Button");
        s.Do("click OnStartTrainingButtonClicked");
        Assert.Contains("Message Text \"You got 100 gift points.\"", s.Show());
        s.Do("click Message Panel Button");
        s.Do("wait 1");
        // With one round set, each task type runs once over the album, which gives three tasks for
        // three photos in the title search.
        s.Do("type numRoundsInputField 1");
    }

    static Newtonsoft.Json.Linq.JObject OnlySession()
    {
        var sessions = SessionsOnServer.Overview("MEMO");
        Assert.Single(sessions);
        Assert.Equal("Holiday 2026", (string)sessions[0]["TaskName"]);
        return (Newtonsoft.Json.Linq.JObject)sessions[0];
    }

    // moves the photos of the sort training into the order given by their IDs (a frame is marked, then moved left)
    static void Sort(Session s, IList<string> order)
    {
        // Each pass moves at most one photo into place, so five passes are enough for three
        // photos.
        for (int step = 0; step < 5; step++)
        {
            // Maps each photo ID to its 1-based frame number as the screen shows it.
            var pos = Regex.Matches(s.Show(), "imageButtonListRT/(\\d)/Content\\d \\[image MEMO photo (\\w+)\\]").Cast<Match>()
                .ToDictionary(m => m.Groups[2].Value, m => int.Parse(m.Groups[1].Value));
            // Finds the first target position k whose photo is not in frame k + 1, or -1 when all
            // are in place. Example: for order [B, A, C] with the screen showing A, B, C, B sits
            // in frame 2 instead of 1, so i = 0.
            int i = Enumerable.Range(0, order.Count).Where(k => pos[order[k]] != k + 1).DefaultIfEmpty(-1).First();
            if (i < 0) return;
            s.Do("click imageButtonListRT/" + pos[order[i]]);
            // Moving left is enough because frames 1 to i already hold their photos, so the wanted
            // one lies to the right; in the example one move takes B from frame 2 to frame 1.
            for (int k = pos[order[i]]; k > i + 1; k--) s.Do("click moveLeftButton");
        }
    }

    // an album without a title is not saved: the editor says so and the album list stays empty
    [Fact]
    public void AnAlbumWithoutATitleIsRefused()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene MEMOStartupScene");
            s.Do("wait 2");
            s.Do("click OnEditModeButtonClicked");
            var log = new StringWriter();     // the new album opens without an exception
            // Console.Error is swapped for a StringWriter only around the click and the wait, and
            // restored before the assertion, so only what these steps wrote is checked.
            var stderr = System.Console.Error;
            System.Console.SetError(log);
            s.Do("click OnNewButtonClicked");
            s.Do("wait 2");
            System.Console.SetError(stderr);
            Assert.DoesNotContain("Exception", log.ToString());
            s.Do("click tglForAllPat");
            // Switching "for all patients" leaves the "for one patient" toggle off.
            Assert.Contains("tglForOnePat [toggle off]", s.Show());
            s.Do("click OnChooseIconButtonClicked");
            s.Do("click Icon 6");
            // The sixth icon button is expected to show the image MEMO_Icons_05.
            Assert.Contains("collectionIconImage [image MEMO_Icons_05]", s.Show());
            s.Do("click OnSaveButtonClicked");
            string screen = s.Show();
            // The refused save keeps the user in the description scene with the message shown.
            Assert.StartsWith("scene MEMOEditContainerDescription", screen);
            Assert.Contains("messagePanel/Text Panel/Message Text \"Please give the album a title.\"", screen);
            s.Do("click Message Panel Button");
            // Leaving without saving takes the user back to the start scene, where no album button
            // may appear.
            s.Do("click OnSaveNoButtonClicked");
            s.Do("wait 2");
            screen = s.Show();
            Assert.StartsWith("scene MEMOStartupScene", screen);
            Assert.DoesNotContain("MEMO Collection Button", screen);
        }
    }

    // an album for all patients with three photos from files is saved, and stays for all after its photos were edited; after a new start and login it opens again with titles, question and photos from the server
    [Fact]
    public void AnAlbumWithThreePhotosIsSavedAndReopened()
    {
        string email;
        List<string> ids;
        using (var s = WithAlbum(out ids, true))
        {
            Assert.Contains("buttonList/0/MEMO Collection Button [button] \"Holiday 2026\"", s.Show());
            Assert.Contains("buttonList/0/Show To Patient Toggle [toggle on]", s.Last);
            Assert.DoesNotContain("buttonList/1/", s.Last);
            // The e-mail is kept because the second session has to log in again as the same
            // therapist.
            email = UserDataSaver.instance.loggedinUser.userEmail;
        }
        // A new Session gets a new empty data folder, so the album, its texts and its photos can
        // only come from the server.
        using (var s = new Session())
        {
            LoginTests.ChooseServerAndVersion(s);
            LoginTests.LogIn(s, email, "secret12");
            s.Do("wait 2");
            s.Do("click Patient Paul Patient");
            s.Do("scene MEMOStartupScene");
            s.Do("wait 2");
            s.Do("click MEMO Collection Button");
            s.Do("click OnEditButtonClicked");
            s.Do("wait 2");
            string screen = s.Show();
            Assert.Contains("ifTitle [input] \"Holiday 2026\"", screen);
            Assert.Contains("ifDescription [input] \"Our summer trip\"", screen);
            Assert.Contains("SortImages Toggle [toggle on]", screen);
            s.Do("click OnEditImagesButtonClicked");
            s.Do("wait 3");
            screen = s.Show();
            Assert.Contains("descriptionHeadlineInputField [input] \"Red house\"", screen);
            Assert.Contains("imageDescriptionInputField [input] \"The house at the lake\"", screen);
            Assert.Contains("Question Row/questionInputField [input] \"What colour is the house?\"", screen);
            Assert.Contains("Answer 0/questionInputField [input] \"Red\"", screen);
            Assert.Contains("Answer 1/questionInputField [input] \"Blue\"", screen);
            // The first tab shows photo 0 with the same ID as when it was made, and a third tab
            // exists.
            Assert.Equal(ids[0], PhotoId(screen));
            Assert.Contains("Photo Tab 3/chooseTabButton", screen);
            for (int i = 1; i < 3; i++)
            {
                // Tabs are named from 1, so the tab for photo i is "Photo Tab i + 1".
                s.Do("click Photo Tab " + (i + 1) + "/chooseTabButton");
                s.Do("wait 2");
                Assert.Contains("descriptionHeadlineInputField [input] \"" + Titles[i] + "\"", s.Show());
                Assert.Equal(ids[i], PhotoId(s.Last));
            }
            // the photos were downloaded into this new data folder
            Assert.Equal(3, Directory.GetFiles(Path.Combine(s.DataDir, "MEMOImages")).Select(f => Path.GetFileName(f).Split('_')[0]).Intersect(ids).Count());
        }
    }

    // the slide show shows the photos in album order with their titles; the session is saved
    [Fact]
    public void SlideShowShowsEachPhotoWithItsTitle()
    {
        using (var s = WithAlbum(out var ids))
        {
            StartTraining(s);
            s.Do("click SlideShow Button");
            s.Do("wait 3");
            for (int i = 0; i < 3; i++)
            {
                string screen = s.Show();
                Assert.StartsWith("scene MEMOSlideShow", screen);
                Assert.Contains("titleLabel \"" + Titles[i] + "\"", screen);
                Assert.Contains("theImage [image MEMO photo " + ids[i] + "]", screen);
                // The closing message is expected only after the last photo has been shown.
                Assert.DoesNotContain("You have looked at all photos", screen);
                s.Do("click OnContinueButtonClicked");
                s.Do("wait 2");
            }
            Assert.Contains("Message Text \"You have looked at all photos. Well done! (rounds: 1)\"", s.Show());
            // The second dialog button ends the training and stores the session, which leads back
            // to the training start.
            s.Do("click Button Panel 1/Button 1");
            s.Do("wait 2");
            Assert.StartsWith("scene MEMOStartTraining", s.Show());
            var session = OnlySession();
            Assert.Equal(1, (int)session["NumResultsOfSession"]);
            // A slide show counts as one result that is fully right.
            Assert.Equal(1.0, (double)session["SumCorrectPercent"]);
        }
    }

    // find the photo of the shown title: right earns 6 points, wrong costs 3; the session holds 2 of 3 right
    [Fact]
    public void FindImageByTitleOnceWrong()
    {
        using (var s = WithAlbum(out var ids))
        {
            StartTraining(s);
            s.Do("click FindImageByTitle Button");
            s.Do("wait 3");
            var scores = new List<string>();
            for (int round = 0; round < 3; round++)
            {
                string screen = s.Show();
                // The label's text holds an escaped line break, and the title is the part after
                // it.
                string title = Regex.Match(screen, "titleLabel \"[^\"]*\\\\n([^\"]*)\"").Groups[1].Value;
                string id = ids[System.Array.IndexOf(Titles, title)];
                var buttons = Regex.Matches(screen, "(Image Button \\d) \\[button\\] \"\" \\[image MEMO photo (\\w+)\\]").Cast<Match>().ToList();
                Assert.Equal(3, buttons.Count);
                // The clicked button is the one showing the title's photo, except in round 1,
                // where it is the first button showing another photo: scores 100 + 6 = 106, then
                // 106 − 3 = 103, then 103 + 6 = 109.
                s.Do("click " + buttons.First(m => (m.Groups[2].Value == id) != (round == 1)).Groups[1].Value);
                s.Do("wait 1");
                scores.Add(Score(s.Show()));
                s.Do("click OnContinueButtonClicked");
                s.Do("wait 3");
            }
            Assert.Equal(new[] { "106", "103", "109" }, scores);
            // Two of three right is shown rounded as 67%.
            Assert.Contains("Message Text \"Tasks solved: 3. Errors: 1. Right: 67%.\\n\\nThe training is over. Well done!\"", s.Show());
            s.Do("click Button Panel 1/Button 1");
            s.Do("wait 2");
            var session = OnlySession();
            Assert.Equal(109, (int)session["GamePoints"]);
            // The same two of three is stored as the fraction 0.667, checked to three digits.
            Assert.Equal(2 / 3.0, (double)session["SumCorrectPercent"], 3);
        }
    }

    // sort the photos into album order: a wrong order costs 5 points per misplaced photo and gives a new trial, the right one earns 10 per photo
    [Fact]
    public void SortImagesWrongThenRight()
    {
        using (var s = WithAlbum(out var ids))
        {
            StartTraining(s);
            s.Do("click SortImages Button");
            s.Do("wait 3");
            // Dragging frame 1 to frame 3 and back checks that a drag moves a photo, and it leaves
            // the order as it was before sorting.
            string first = Regex.Match(s.Show(), "imageButtonListRT/1/Content1 \\[image MEMO photo (\\w+)\\]").Groups[1].Value;
            s.Do("drag imageButtonListRT/1 imageButtonListRT/3");
            Assert.Contains("imageButtonListRT/3/Content3 [image MEMO photo " + first + "]", s.Show());
            s.Do("drag imageButtonListRT/3 imageButtonListRT/1");
            Assert.Contains("imageButtonListRT/1/Content1 [image MEMO photo " + first + "]", s.Show());
            // This order swaps the first two photos, so two photos are out of place.
            Sort(s, new[] { ids[1], ids[0], ids[2] });
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 3");
            Assert.Contains("headlineLabel \"Not yet right: the red photos are in the wrong place.\"", s.Show());
            Assert.Equal("100", Score(s.Last));
            // After a wrong order, Continue gives a new trial of the same task.
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 3");
            Sort(s, ids);
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 3");
            Assert.Contains("headlineLabel \"All photos are in the right order. Well done!\"", s.Show());
            // The right order raises the score by 30, 10 for each of the three photos.
            Assert.Equal("130", Score(s.Last));
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 3");
            Assert.StartsWith("scene MEMOStartTraining", s.Show());
            var session = OnlySession();
            Assert.Equal(130, (int)session["GamePoints"]);
            // The wrong trial and the right one are stored as two results of the one session.
            Assert.Equal(2, (int)session["NumResultsOfSession"]);
        }
    }

    // the question written in the editor is asked with its answers: the right one earns 8 points; asked again, the wrong one costs 4
    [Fact]
    public void AskTheQuestionWrittenInTheEditor()
    {
        using (var s = WithAlbum(out var ids))
        {
            StartTraining(s);
            s.Do("click AskEasyQuestions Button");
            s.Do("wait 3");
            string screen = s.Show();
            Assert.Contains("questionText \"What colour is the house?\"", screen);
            // The answers are matched by pattern because their row numbers may vary.
            Assert.Matches("Answer Row \\d/Correct \\[button\\] \"Red\"", screen);
            Assert.Matches("Answer Row \\d/Wrong \\[button\\] \"Blue\"", screen);
            Assert.Contains("theImage [image MEMO photo " + ids[0] + "]", screen);
            s.Do("click Correct");
            s.Do("wait 1");
            // 100 + 8 = 108.
            Assert.Equal("108", Score(s.Show()));
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 2");
            Assert.Contains("Message Text \"Tasks solved: 1, all of them right.\\n\\nThe training is over. Well done!\"", s.Show());
            // The first dialog button starts the same question again instead of leaving.
            s.Do("click Button Panel 0/Button 0");
            s.Do("wait 3");
            s.Do("click Wrong");
            s.Do("wait 1");
            // 108 − 4 = 104.
            Assert.Equal("104", Score(s.Show()));
            s.Do("click OnContinueButtonClicked");
            s.Do("wait 2");
            Assert.Contains("Message Text \"Tasks solved: 1. Errors: 1. Right: 0%.\\n\\nThe training is over. Well done!\"", s.Show());
            s.Do("click Button Panel 1/Button 1");
            s.Do("wait 2");
            var session = OnlySession();
            Assert.Equal(104, (int)session["GamePoints"]);
            Assert.Equal(2, (int)session["NumResultsOfSession"]);
            // The two results, 1 right and 0 right, add up to the stored 1.0.
            Assert.Equal(1.0, (double)session["SumCorrectPercent"], 3);
        }
    }
}
