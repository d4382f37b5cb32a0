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
        "LoginScene = " + ES + SINGLETONS + "TranslationOverlayContent LoginSceneContent LoginSceneScript",
        "UserEditScene = " + ES + "UserEditSceneContent UserEditSceneScript",
        "PatientListScene = " + ES + "PatientListSceneContent PatientListSceneScript",
        "PatientEditScene = " + ES + "PatientEditSceneContent PatientEditSceneScript",
        "IADLScene = " + ES + "IADLSceneContent IADLSceneScript",
        "ModuleChoiceScene = " + ES + "ModuleChoiceSceneContent ModuleChoiceSceneScript",
        "ShowResultsScene = " + ES + "ShowResultsSceneContent ShowResultsSceneScript",
        "HighScoreScene = " + ES + "HighScoreSceneContent HighScoreSceneScript",
        "ThemeChoiceScene = " + ES + "ThemeChoiceSceneContent ThemeChoiceSceneScript",
        "LERNStrategyScene = " + ES + "LearnStrategySceneContent LearnStrategySceneScript",
        "APHAStartupScene = " + ES + "APHAStartupSceneContent APHAStartupSceneScript",
        "APHATrainingScene = " + ES + "APHATrainingSceneContent APHATrainingSceneScript",
        "MEMOStartupScene = " + ES + "MEMOStartupSceneContent MEMOStartupSceneScript",
        "MEMOStartTraining = " + ES + "MEMOStartTrainingContent MEMOStartTrainingScript",
        "MEMOSlideShow = " + ES + "MEMOSlideShowContent MEMOSlideShowScript",
        "MEMOFindImageByTitle = " + ES + "MEMOFindImageByTitleContent MEMOFindImageByTitleScript",
        "MEMOFindTitleByImage = " + ES + "MEMOFindTitleByImageContent MEMOFindTitleByImageScript",
        "MEMOSortImages = " + ES + "MEMOSortImagesContent MEMOSortImagesScript",
        "MEMOAskQuestions = " + ES + "MEMOAskQuestionsContent MEMOAskQuestionsScript",
        "MEMOEditContainerDescription = " + ES + "MEMOEditContainerDescriptionContent MEMOEditContainerDescriptionScript",
        "MEMOEditorScene = " + ES + "MEMOEditorSceneContent MEMOEditorSceneScript",
        "MEMOEditImageData = " + ES + "MEMOEditImageDataScript",
        "MEMOQuestionListScene = " + ES + "MEMOQuestionListSceneScript",
        "MEMOEditQuestion = " + ES + "MEMOEditQuestionScript",
        "VIWOStartupScene = " + ES + "VIWOStartupSceneContent VIWOStartupSceneScript",
        "VIWOTrainingScene = " + ES + "VIWOTrainingSceneContent VIWOTrainingScript",
        "VISEStartupScene = " + ES + "VISEStartupSceneContent VISEStartupSceneScript",
        "SMEMStartupScene = " + ES + "SMEMStartupSceneContent SMEMStartupSceneScript",
        "SMEMTrainingScene = " + ES + "SMEMTrainingSceneContent SMEMTrainingSceneScript",
        "EYEWStartupScene = " + ES + "EYEWDataSaver EYEWStartupSceneContent EYEWStartupSceneScript", // its data saver, made anew after the Q&A scene ends EYEW
        "EYEWEnvironmentAll = " + ES + "EYEWEnvironmentAllContent EnvironmentAll",
        "EYEWQandAScene = " + ES + "EYEWQandASceneContent QandAScene",
        "VISCSelectScreeningScene = " + ES + "VISCSelectScreeningSceneContent VISCSelectScreeningSceneScript",
        "VISCScreeningScene = " + ES + "VISCScreeningSceneContent VISCScreeningScript",
        "VISPSelectLevelScene = " + ES + "VISPSelectLevelSceneContent VISPSelectLevelSceneScript",
        "VISPTrainingScene = " + ES + "VISPTrainingSceneContent VISPTrainingSceneScript",
        "VISATrainingScene = " + ES + "VISATrainingSceneContent VISATrainingSceneScript",
        "VIPLSelectLevelScene = " + ES + "VIPLSelectLevelSceneLayout VIPLSelectLevelSceneScript",
        "VIPLTrainingScene = " + ES + "VIPLTrainingSceneLayout VIPLTrainingSceneScript",
        "VIATSelectLevelScene = " + ES + "VIATSelectLevelSceneLayout VIATSelectLevelSceneScript",
        "VIATTrainingScene = " + ES + "VIATTrainingSceneLayout VIATTrainingSceneScript",
        "VIMESelectLevelScene = " + ES + "VIMESelectLevelSceneLayout VIMESelectLevelSceneScript",
        "VIMETrainingScene = " + ES + "VIMETrainingSceneLayout VIMETrainingSceneScript",
        "TIMEStartupScene = " + ES + "TIMEStartupSceneContent TIMEStartupSceneScript",
        "TIMESelectLevelScene = " + ES + "TIMESelectLevelSceneContent TIMESelectLevelSceneScript",
        "TIMETrainingScene = " + ES + "TIMETrainingSceneContent TIMETrainingSceneScript",
        "ALERStartupScene = " + ES + "ALERStartupSceneContent ALERStartupSceneScript",
        "ALERTrainingScene = " + ES + "ALERTrainingSceneContent ALERTrainingSceneScript",
        "ATFOStartupScene = " + ES + "ATFOStartupSceneContent ATFOStartupSceneScript",
        "ATFOTrainingScene = " + ES + "ATFOTrainingSceneContent ATFOTrainingSceneScript",
        "FrankLerntPythonScene = " + ES + "FrankLerntPythonScript", // the translation server's test scene (no menu opens it)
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
                // A built scene refers to its scripts by asset GUID. Here a bare type name is
                // looked up in the game assembly, then the engine, then this one, and the first
                // match wins.
                var t = game.GetType(name) ?? engine.GetType(name) ?? typeof(SceneTable).Assembly.GetType(name);
                if (t == null) Console.Error.WriteLine("scene table: " + name + " is not in the build");
                else types.Add(t);
            }
            UnityEngine.PlayerHost.RegisterScene(parts[0].Trim(), types.ToArray());
        }
    }
}
