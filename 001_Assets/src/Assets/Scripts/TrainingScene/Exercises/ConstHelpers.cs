// Scene and marker names of the APHA exercises.
public static class C
{
    public const string APHATrainingScene = "APHATrainingScene";
    public const string Finished = "Finished";
}

public static class ConstHelpers
{
    public enum SceneNames { APHATrainingScene }
}
