using System;

// VIWO's games and their level counts (the data part; the card-table layout constants are another part of this class).
public static partial class VIWOConst
{
    // the games in the order of VIW0..VIW4
    public enum VIWO_AREAS { NBack, VerbAG, VisAG, VerbVisAG, Game17and4 }

    // levels per game; VisAG's level table is not in this source, it has 12 like its verbal counterpart
    public static readonly int[] NUM_LEVELS = {
        VIWOConstNBack.SLevelDescr.Length,
        VIWOConstVerbAG.SLevelDescr.Length,
        12,
        VIWOConstVerbVisAG.SLevelDescr.Length,
        VIWOConstGame17and4.SLevelDescr.Length };

    public static int TrainModule2Diff(GlobalConst.HA_TrainModule module)
    {
        string name = module.ToString();
        if (name.Length == 4 && name.StartsWith("VIW") && char.IsDigit(name[3]) && name[3] - '0' < NUM_LEVELS.Length)
            return name[3] - '0';
        throw new ArgumentOutOfRangeException("module", module, "not a VIWO game");
    }

    public static GlobalConst.HA_TrainModule Diff2TrainModule(int diff)
    {
        if (diff < 0 || diff >= NUM_LEVELS.Length)
            throw new ArgumentOutOfRangeException("diff");
        return (GlobalConst.HA_TrainModule)Enum.Parse(typeof(GlobalConst.HA_TrainModule), "VIW" + diff);
    }

    // session level = levels of all earlier games + level in the game
    public static void CalculateDiffucultyAndLevel(int sessionLevel, out int difficulty, out int level)
    {
        difficulty = 0;
        level = Math.Max(0, sessionLevel);
        while (difficulty < NUM_LEVELS.Length - 1 && level >= NUM_LEVELS[difficulty])
        {
            level -= NUM_LEVELS[difficulty];
            difficulty++;
        }
        if (level >= NUM_LEVELS[difficulty])
            level = NUM_LEVELS[difficulty] - 1;
    }
}
