// The operation of a VISE maths task (VISEMathTask) and of a money task (VISEMoneyTask).
public enum VISEMathOperation { VMAOadd, VMAOsub, VMAOmulti, VMAOdiv }

public enum VISEMoneyOperation { VMOOshowNotes }
