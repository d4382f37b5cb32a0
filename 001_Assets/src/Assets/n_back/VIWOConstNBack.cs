/// <summary>
/// Level table for the n-back game, with one nine-column row per level for NBack_LevelDescr. Levels
/// 1 to 3 use 1-back and levels 4 to 6 use 2-back. The taskKind column makes NBack_Task pair cards
/// by identity (0, 3), colour (1, 4) or points (2, 5).
/// </summary>
public static class VIWOConstNBack
{
    public static string[] SLevelDescr = {
//     niv;  nextElem.min; nextElem.max; nBack; Instr; max.At; showPoints; taskKind; zPoints
     " 1;            2;            5;    1;   0;     2000;         0;        0;         2",
     " 2;            2;            5;    1;   1;     2000;         0;        1;         4",
     " 3;            2;            5;    1;   2;     2000;         1;        2;         4",
     " 4;            2;            5;    2;   3;     2000;         0;        3;         6",
     " 5;            2;            5;    2;   4;     2000;         0;        4;         8",
     " 6;            2;            5;    2;   5;     2000;         1;        5;         8",
    };
}
