// VIWO card-table constants: layouts, card geometry and animation, deck size, game range, stars per level.
public static partial class VIWOConst
{
    // the stacks around the centre stack; VerbAG_Task names the circle "circle", the layout code "circular"
    public enum LayoutKind { horizontal, circular, circle = circular }

    public const float rotateDuration = 0.5f;                 // seconds for turning a card over
    public const float cardAspectRatio = 63f / 88f;           // width / height of a playing card
    public const float centerCircleRadiusSizeFactor = 1.15f;  // centre stack radius in half card diagonals
    public const float cardRoundnessPercent = 0.05f;          // corner radius as part of the card height
    public const int maxNumCards = 52;                        // 13 values (2..A) x 4 suits

    public const VIWO_AREAS minTrainingArea = VIWO_AREAS.NBack;
    public const VIWO_AREAS maxTrainingArea = VIWO_AREAS.Game17and4;

    public const int MIN_STARS_PER_LEVEL = 5;
    public const int MAX_STARS_PER_LEVEL = 30;
}
