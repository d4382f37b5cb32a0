/// <summary>
/// Holds three values together: a level, a random seed and a minimum step count.
/// </summary>
public class VISAPreCalcTriple
{
    public int level;
    public int randSeed;
    public int minSteps;
}
