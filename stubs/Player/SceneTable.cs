// The Unity player's part: the scene table (scene name -> root scripts), as the built scenes would hold them.
// A type that is not in the build (yet) is skipped with a note on stderr.
using System;
using System.Collections.Generic;
using System.Linq;

public static class SceneTable
{
    const string ES = "UnityEngine.EventSystems.EventSystem ";
    const string SINGLETONS = "SceneFader UserDataSaver TextParser ALERDataSaver APHADataSaver ATFODataSaver EYEWDataSaver MEMODataSaver SMEMDataSaver TIMEDataSaver VISEDataSaver VIATDataSaver VIMEDataSaver VIPLDataSaver VISADataSaver VISCDataSaver VISPDataSaver VIWODataSaver ";

    public static readonly string[] Lines =
    {
        "LoginScene = " + ES + SINGLETONS + "LoginSceneScript",
        "UserEditScene = " + ES + "UserEditSceneScript",
        "PatientListScene = " + ES + "PatientListSceneScript",
        "PatientEditScene = " + ES + "PatientEditSceneScript",
        "IADLScene = " + ES + "IADLSceneScript",
        "ModuleChoiceScene = " + ES + "ModuleChoiceSceneScript",
        "ShowResultsScene = " + ES + "ShowResultsSceneScript",
        "HighScoreScene = " + ES + "HighScoreSceneScript",
        "ThemeChoiceScene = " + ES + "ThemeChoiceSceneScript",
        "LERNStrategyScene = " + ES + "LearnStrategySceneScript",
        "APHAStartupScene = " + ES + "APHAStartupSceneScript",
        "APHATrainingScene = " + ES + "APHATrainingSceneScript",
        "MEMOStartupScene = " + ES + "MEMOStartupSceneScript",
        "MEMOStartTraining = " + ES + "MEMOStartTrainingScript",
        "MEMOSlideShow = " + ES + "MEMOSlideShowScript",
        "MEMOFindImageByTitle = " + ES + "MEMOFindImageByTitleScript",
        "MEMOFindTitleByImage = " + ES + "MEMOFindTitleByImageScript",
        "MEMOSortImages = " + ES + "MEMOSortImagesScript",
        "MEMOAskQuestions = " + ES + "MEMOAskQuestionsScript",
        "MEMOEditContainerDescription = " + ES + "MEMOEditContainerDescriptionScript",
        "MEMOEditorScene = " + ES + "MEMOEditorSceneScript",
        "MEMOEditImageData = " + ES + "MEMOEditImageDataScript",
        "MEMOQuestionListScene = " + ES + "MEMOQuestionListSceneScript",
        "MEMOEditQuestion = " + ES + "MEMOEditQuestionScript",
        "VIWOStartupScene = " + ES + "VIWOStartupSceneScript",
        "VIWOTrainingScene = " + ES + "VIWOTrainingScript",
        "VISEStartupScene = " + ES + "VISEStartupSceneScript",
        "SMEMStartupScene = " + ES + "SMEMStartupSceneScript",
        "SMEMTrainingScene = " + ES + "SMEMTrainingSceneScript",
        "EYEWStartupScene = " + ES + "EYEWStartupSceneScript",
        "EYEWQandAScene = " + ES + "QandAScene",
        "VISCSelectScreeningScene = " + ES + "VISCSelectScreeningSceneScript",
        "VISCScreeningScene = " + ES + "VISCScreeningScript",
        "VISPSelectLevelScene = " + ES + "VISPSelectLevelSceneScript",
        "VISPTrainingScene = " + ES + "VISPTrainingSceneScript",
        "VISATrainingScene = " + ES + "VISATrainingSceneScript",
        "VIPLSelectLevelScene = " + ES + "VIPLSelectLevelSceneScript",
        "VIPLTrainingScene = " + ES + "VIPLTrainingSceneScript",
        "VIATSelectLevelScene = " + ES + "VIATSelectLevelSceneScript",
        "VIATTrainingScene = " + ES + "VIATTrainingSceneScript",
        "VIMESelectLevelScene = " + ES + "VIMESelectLevelSceneScript",
        "VIMETrainingScene = " + ES + "VIMETrainingSceneScript",
        "TIMEStartupScene = " + ES + "TIMEStartupSceneScript",
        "TIMESelectLevelScene = " + ES + "TIMESelectLevelSceneScript",
        "TIMETrainingScene = " + ES + "TIMETrainingSceneScript",
        "ALERStartupScene = " + ES + "ALERStartupSceneScript",
        "ALERTrainingScene = " + ES + "ALERTrainingSceneScript",
        "ATFOStartupScene = " + ES + "ATFOStartupSceneScript",
        "ATFOTrainingScene = " + ES + "ATFOTrainingSceneScript",
        // no script in this source: these load empty
        "SubscriptionsManagerScene =", "OpenVideosScene =", "ShowScreeningResultsScene =", "APHASelectLevelScene =",
        "ALERSelectLevelScene =", "ATFOSelectLevelScene =", "SMEMSelectLevelScene =", "VISESelectLevelScene =",
        "VISETrainingScene =", "VISASelectLevelScene =",
    };

    // the scene's own script (the last on its line), whose inspector wiring SceneWiring adds
    public static string MainScript(string scene)
    {
        var line = Lines.FirstOrDefault(l => l.Split('=')[0].Trim() == scene);
        return line == null ? null : line.Split('=')[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
    }

    public static void Register()
    {
        var game = System.Reflection.Assembly.Load("Assembly-CSharp");
        var engine = typeof(UnityEngine.Object).Assembly;
        foreach (var line in Lines)
        {
            var parts = line.Split('=');
            var types = new List<Type>();
            foreach (var name in parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var t = game.GetType(name) ?? engine.GetType(name);
                if (t == null) Console.Error.WriteLine("scene table: " + name + " is not in the build");
                else types.Add(t);
            }
            UnityEngine.PlayerHost.RegisterScene(parts[0].Trim(), types.ToArray());
        }
    }
}
