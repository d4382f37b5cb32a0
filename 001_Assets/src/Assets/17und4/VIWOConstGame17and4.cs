/// <summary>
/// Level table for the card game, one string per level. Game17and4_LevelDescr parses each row into
/// its seven semicolon-separated columns in the header's order, and the time column uses a dot as
/// its decimal separator.
/// </summary>
public static class VIWOConstGame17and4
{
    public static string[] SLevelDescr = {
//     niv;      NoPlay;     Risco ;    HideC;     Instr;       AT; zPoints
       " 1;         2;            70;         0;         0;      8.0;       10",
       " 2;         3;            70;         1;         0;     12.0;       32",
       " 3;         4;            70;         1;         0;     16.0;       40",
       " 4;         3;            60;         1;         0;     12.0;       36",
       " 5;         4;            60;         1;         0;     16.0;       44",
       " 6;         3;            50;         1;         0;     12.0;       40",
       " 7;         4;            50;         1;         0;     16.0;       48",
    };
}
