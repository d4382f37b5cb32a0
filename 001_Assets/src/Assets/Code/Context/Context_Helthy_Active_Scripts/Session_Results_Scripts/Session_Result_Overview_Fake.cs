/*
 * Holds one session's result figures in public fields, with a constructor setting zero or empty
 * defaults.
 */
using System;


public class Session_Result_Overview_Fake
{
    public Int32 gamePoints;
    public DateTime startDT;
    public DateTime endDT;
    public Single correctPercent;
    public Int32 reacTime;
    public Int32 level;
    public GlobalConst.HA_TrainModule trainModule;
    public Single Activity;

    public Session_Result_Overview_Fake()
    {
        gamePoints = 0;
        startDT = DateTime.MinValue;
        endDT = DateTime.MinValue;
        correctPercent = 0;
        // Unlike the zero defaults, -1 keeps an unset reaction time apart from a real zero.
        reacTime = -1;
        level = 0;
        Activity = 0;
        trainModule = GlobalConst.HA_TrainModule.Unknown;
    }
}
