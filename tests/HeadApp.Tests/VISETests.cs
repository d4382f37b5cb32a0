using Xunit;

// VISE (visual search): the startup screen with difficulty, task shares and duration; the training scene has no script in this source.
public class VISETests
{
    // a difficulty, task shares and a duration chosen, the params saved on the server, the training scene loaded
    [Fact]
    public void ChosenSharesAndDurationAreSavedAndEasyLoadsTheTraining()
    {
        using (var s = LoginTests.TherapistWithPatient())
        {
            s.Do("scene VISEStartupScene VISE");
            s.Do("click limitDurationToggle");
            // toggling the limit on shows the slider at 6, which the server stores as
            // TrainDuration 30
            Assert.Contains("durationSlider [slider] 6", s.Show());
            s.Do("select percentageMathSlider 0");
            s.Do("click OnSaveButtonClicked");
            // only the math share was set; the server holds the other two shares at values this
            // run never chose
            var param = SessionsOnServer.Post("api/getVISETrainingContinueData")["Param"];
            Assert.Equal(30, (int)param["TrainDuration"]);
            Assert.Equal(50, (int)param["PercentageImages"]);
            Assert.Equal(0, (int)param["PercentageMath"]);
            Assert.Equal(25, (int)param["PercentageMoney"]);

            s.Do("click Easy Button");
            Assert.Contains("Message Panel Button", s.Show());
            Assert.Contains("scene VISETrainingScene has no content in this source", s.Do("click Message Panel Button"));
            // checked after the scene change, so the choice of Easy and its image pool outlive the
            // startup scene
            Assert.Equal(VISEConst.VISE_Difficulty.Easy, VISEDataSaver.instance.difficulty);
            Assert.NotNull(VISEDataSaver.instance.imagesToMatchPool);
        }
    }
}
