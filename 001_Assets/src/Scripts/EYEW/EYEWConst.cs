// EYEW constants, indexed by difficulty (Easy, Medium, Hard).
public static class EYEWConst
{
    // seconds the street scene is shown after the countdown; long enough for two sounds (5 s and 20 s after start, up to 15 s each)
    public static readonly int[] LENGTH_OF_SCENE = { 30, 40, 50 };
    // points for a right answer; a wrong one costs half, "don't know" 40 %
    public static readonly int[] GAMEPOINT_PER_ANSWER = { 10, 15, 20 };
}
