public static class VIWOConstVisAG
{
    // a level with two colours needs at least one unchanged card of each colour, so its match.min is 2
    public static string[] SLevelDescr = {
//     niv;  numPositions; numColors; numShown; match.min; match.max; Instr;   AT; maxReakT; zPoints
      " 1;             4;         1;        2;         1;         1;     0;  3.0;     10.0;       6",
      " 2;             5;         1;        3;         1;         2;     0;  3.0;     10.0;       8",
      " 3;             6;         1;        3;         1;         2;     0;  3.5;     11.0;      10",
      " 4;             6;         2;        4;         2;         2;     1;  3.5;     11.0;      12",
      " 5;             7;         1;        4;         1;         3;     0;  4.0;     12.0;      12",
      " 6;             7;         2;        4;         2;         3;     1;  4.0;     12.0;      14",
      " 7;             8;         1;        5;         2;         3;     0;  4.5;     13.0;      16",
      " 8;             8;         2;        5;         2;         3;     1;  4.5;     13.0;      18",
      " 9;             9;         1;        5;         2;         4;     0;  5.0;     14.0;      18",
      "10;             9;         2;        6;         2;         4;     1;  5.0;     14.0;      20",
      "11;            10;         1;        6;         3;         4;     0;  5.5;     15.0;      22",
      "12;            10;         2;        6;         3;         4;     1;  5.5;     15.0;      24",
    };
}
