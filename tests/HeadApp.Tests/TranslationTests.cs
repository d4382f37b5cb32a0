using System;
using System.IO;
using System.Linq;
using Xunit;

// Text pools and the translation overlay: a screen's texts from its shipped pool, a changed text saved, shown and uploaded.
public class TranslationTests
{
    // the overlay (F12) edits the login screen's pool: saved under the data folder, shown when the screen opens again, uploaded
    [Fact]
    public void ATextChangedInTheOverlayIsSavedShownAndUploaded()
    {
        using (var s = new Session())
        {
            s.Do("click OnChangeServerButtonClicked");
            s.Do("type serverAddressInputField 127.0.0.1");
            s.Do("click OnChangeServerOKButtonClicked");
            string shipped = "Do you train at home or do you work as a therapist? If you have a licence code, enter it first.";
            Assert.Contains("versionQuestionText \"" + shipped + "\"", s.Show());
            s.Do("key F12");
            string overlay = s.Show();
            Assert.Contains("sceneDropdown [dropdown] 0 \"LoginScene\"", overlay);
            Assert.Contains("Source Version Question Text0/variantInputField [input (disabled)] \"" + shipped + "\"", overlay);

            string changed = "Train at home or work as a therapist? " + Guid.NewGuid().ToString("N").Substring(0, 6);
            s.Do("type Dest Version Question Text0/variantInputField " + changed);
            s.Do("click OnSaveButtonClicked");
            s.Do("wait 3");
            Assert.DoesNotContain("translationPanelPrefab", s.Show());
            s.Do("scene LoginScene");
            s.Do("wait 1");
            Assert.Contains("versionQuestionText \"" + changed + "\"", s.Show());

            string file = Directory.GetFiles(s.DataDir, "LoginScene.en-US.txt", SearchOption.AllDirectories).Single();
            Assert.Contains(changed, File.ReadAllText(file));
            var upload = HeadAppServer.Recorded("poolDebugStr").Single(r => ((string)r["Pool"]).Contains(changed));
            Assert.Equal("LoginScene", (string)upload["SceneFile"]);
            Assert.Equal("en-US", (string)upload["Locale"]);

            // German chosen as the source, then a scene with no German text: its English text is shown
            s.Do("key F12");
            s.Do("click OnGermanButtonClicked");
            Assert.Contains("Source Version Question Text0/variantInputField [input (disabled)] \"Trainieren Sie zu Hause", s.Show());
            s.Do("select sceneDropdown 1");
            Assert.Contains("Source Level_No0/variantInputField [input (disabled)] \"Level {0}\"", s.Show());
        }
    }
}
