using UnityEngine;

// The card patterns themselves are drawn round by round in the training scene; the task fixes where the slots lie.
public class VisAG_Task
{
    public int posRandomSeed;
    public VisAG_LevelDescr levelDescr;

    public VisAG_Task(VisAG_LevelDescr aLevelDescr)
    {
        levelDescr = aLevelDescr;
        posRandomSeed = UnityEngine.Random.Range(0, int.MaxValue);
    }
}
