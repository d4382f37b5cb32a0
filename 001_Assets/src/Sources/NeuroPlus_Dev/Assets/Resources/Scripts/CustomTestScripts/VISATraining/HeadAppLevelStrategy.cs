// the level-strategy holder VISATrainingSceneScript imports with `using static HeadAppLevelStrategy.FSA;` (nothing of it is used)
public static class HeadAppLevelStrategy
{
    public static class FSA { }
}
