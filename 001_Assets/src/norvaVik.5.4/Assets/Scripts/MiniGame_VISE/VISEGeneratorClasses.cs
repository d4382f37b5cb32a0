/*
 * Builds the content of arithmetic and money tasks. VISEMathTask holds two operands and an
 * operation. Its constructor adjusts the operands so that subtraction never goes negative and
 * division is always whole. The task text and the answer are then produced on demand.
 * VISEMoneyTask pays an amount with at most the per-currency note limit from the VISEConst note
 * table. It then splits notes at random into smaller ones, which gives a second, longer way to pay
 * the same sum. Its copy constructor shares the note lists instead of copying them.
 */
using System.Collections.Generic;

public class VISEMathTask
{
    public VISEMathOperation operation;
    private int op1;
    private int op2;

    /// <summary>
    /// Computed again on every read. Any operation other than add, sub or multi falls through to
    /// integer division, which the constructor has made exact for VMAOdiv.
    /// </summary>
    public int mathResult
    {
        get
        {
            switch (operation)
            {
                case VISEMathOperation.VMAOadd: return (op1 + op2);
                case VISEMathOperation.VMAOsub: return (op1 - op2);
                case VISEMathOperation.VMAOmulti: return (op1 * op2);
                default: return (op1 / op2);
            }
        }
    }

    public string sResult
    {
        get { return mathResult.ToString(); }
    }

    /// <summary>
    /// Puts the operation symbol between the two operands: 12 and 4 with "+" give "12+4".
    /// mathOperands is read by position: add, subtract, multiply, and then index 3 for any other
    /// operation. It therefore needs at least four entries.
    /// </summary>
    public string sTask(string[] mathOperands)
    {
        switch (operation)
        {
            case VISEMathOperation.VMAOadd: return string.Format("{0}{2}{1}", op1, op2, mathOperands[0]);
            case VISEMathOperation.VMAOsub: return string.Format("{0}{2}{1}", op1, op2, mathOperands[1]);
            case VISEMathOperation.VMAOmulti: return string.Format("{0}{2}{1}", op1, op2, mathOperands[2]);
            default: return string.Format("{0}{2}{1}", op1, op2, mathOperands[3]);
        }
    }

    public VISEMathTask(VISEMathOperation aOperation, int aOp1, int aOp2)
    {
        operation = aOperation;
        op1 = aOp1;
        op2 = aOp2;
        // Only subtraction and division are adjusted; add and multi keep their operands as given.
        switch (operation)
        {
            case VISEMathOperation.VMAOsub: {
                    // A result that would be zero or negative becomes 0-0. So 3-7 turns into 0-0,
                    // and 5-5 also turns into 0-0.
                    if (op1 <= op2)
                    {
                        op1 = 0;
                        op2 = 0;
                    }
                }
                break;
            case VISEMathOperation.VMAOdiv: {
                    // A zero divisor becomes 1 before the modulo below, which would otherwise
                    // throw. A division that does not come out even becomes 0/1. So 7/2 turns into
                    // 0/1 with result 0, while 8/2 stays as it is and gives 4.
                    if (op2 == 0) op2 = 1;
                    if (op1 % op2 != 0) { op1 = 0; op2 = 1; }
                }
                break;
        }
    }
}

public class VISEMoneyTask
{
    /// <summary>
    /// Reset to 0 whenever the amount cannot be paid within the note limit.
    /// </summary>
    public int moneyValue;
    public List<int> bankNotes;
    /// <summary>
    /// Holds the same total split into more notes. It ends as null when no split happened. It stays
    /// an empty list when the amount was zero or less, or could not be paid.
    /// </summary>
    public List<int> alternateBankNotes;

    public VISEMoneyOperation operation;
    public int secondValue;

    /// <summary>
    /// Scans from the end and returns the last matching index, or -1 when the note is absent.
    /// </summary>
    private int indexOfNotes(int aNote)
    {
        for (int i = (bankNotes.Count - 1); i >= 0; i--)
        {
            if (bankNotes[i] == aNote) return i;
        }
        return -1;
    }

    private int indexOfAlternateNotes(int aNote)
    {
        for (int i = (alternateBankNotes.Count - 1); i >= 0; i--)
        {
            if (alternateBankNotes[i] == aNote) return i;
        }
        return -1;
    }

    public VISEMoneyTask(int aMoneyValue, VISEConst.Currencies curr)
    {
        moneyValue = aMoneyValue;
        operation = VISEMoneyOperation.VMOOshowNotes;
        secondValue = 0;
        bankNotes = new List<int>();
        alternateBankNotes = new List<int>();

        // Zero or negative amounts give a task with both lists empty. alternateBankNotes is not
        // set to null on this path.
        if (moneyValue <= 0) { moneyValue = 0; return; }

        // Greedy split over the currency's row, in table order. Each value is taken as often as it
        // fits, until the rest is zero or the note limit is reached. With a row of 50, 20, 10, the
        // amount 80 yields 50, 20, 10.
        for (int i = 0; i < VISEConst.noteValues.GetLength(1); i++)
        {
            while (aMoneyValue >= VISEConst.noteValues[(int)curr, i] && bankNotes.Count < VISEConst.MAX_NUM_NOTES[(int)curr])
            {
                bankNotes.Add(VISEConst.noteValues[(int)curr, i]);
                alternateBankNotes.Add(VISEConst.noteValues[(int)curr, i]);
                aMoneyValue -= VISEConst.noteValues[(int)curr, i];
                if (aMoneyValue == 0)
                    break;
            }
            if ((aMoneyValue == 0) || (bankNotes.Count == VISEConst.MAX_NUM_NOTES[(int)curr]))
                break;
        }

        // A remainder means the amount cannot be paid with at most MAX_NUM_NOTES notes from the
        // table. The task is then emptied and moneyValue is reset to 0.
        if (aMoneyValue != 0)
        {
            moneyValue = 0;
            bankNotes.Clear();
            alternateBankNotes.Clear();
            return;
        }

        // Each pass picks one denomination at random. If that note is present, one of them is
        // replaced by smaller notes with the same sum, so the total stays moneyValue. Picks of
        // absent notes add nothing, and safeCount stops the loop after 20 passes.
        int safeCount = 0;
        while ((alternateBankNotes.Count < VISEConst.MAX_NUM_NOTES[(int)curr]) && (safeCount++ < 20))
        {
            int noteToChange;
            switch (UnityEngine.Random.Range(0, 6))
            {
                case 0:
                    noteToChange = indexOfAlternateNotes(100);
                    if (noteToChange > -1)
                    {
                        // Inserting at the same index pushes earlier inserts to the right, so the
                        // pieces fill the removed note's slot. The list can end up out of order
                        // until the final sort.
                        alternateBankNotes.RemoveAt(noteToChange);
                        alternateBankNotes.Insert(noteToChange, 50);
                        alternateBankNotes.Insert(noteToChange, 50);
                    }
                    break;
                case 1:
                    // This split adds four notes in cWon and two otherwise, so it needs that much
                    // room below the limit. With a limit of 6 outside cWon, a list of 4 may split
                    // (to 6) but a list of 5 may not. The other cases add one note each and are
                    // bounded by the loop condition, so the list never exceeds the limit.
                    if (alternateBankNotes.Count < (VISEConst.MAX_NUM_NOTES[(int)curr] - ((curr == VISEConst.Currencies.cWon) ? 3 : 1)))
                    {
                        noteToChange = indexOfAlternateNotes(50);
                        if (noteToChange > -1)
                        {
                            alternateBankNotes.RemoveAt(noteToChange);
                            if (curr == VISEConst.Currencies.cWon) {
                                alternateBankNotes.Insert(noteToChange, 10);
                                alternateBankNotes.Insert(noteToChange, 10);
                                alternateBankNotes.Insert(noteToChange, 10);
                                alternateBankNotes.Insert(noteToChange, 10);
                                alternateBankNotes.Insert(noteToChange, 10);
                            } else {
                                alternateBankNotes.Insert(noteToChange, 20);
                                alternateBankNotes.Insert(noteToChange, 20);
                                alternateBankNotes.Insert(noteToChange, 10);
                            }
                        }
                    }
                    break;
                case 2:
                    noteToChange = indexOfAlternateNotes(20);
                    if (noteToChange > -1)
                    {
                        alternateBankNotes.RemoveAt(noteToChange);
                        alternateBankNotes.Insert(noteToChange, 10);
                        alternateBankNotes.Insert(noteToChange, 10);
                    }
                    break;
                case 3:
                    noteToChange = indexOfAlternateNotes(10);
                    if (noteToChange > -1)
                    {
                        alternateBankNotes.RemoveAt(noteToChange);
                        alternateBankNotes.Insert(noteToChange, 5);
                        alternateBankNotes.Insert(noteToChange, 5);
                    }
                    break;
                case 4:
                    if (alternateBankNotes.Count < (VISEConst.MAX_NUM_NOTES[(int)curr] - ((curr == VISEConst.Currencies.cWon) ? 3 : 1)))
                    {
                        noteToChange = indexOfAlternateNotes(5);
                        if (noteToChange > -1)
                        {
                            alternateBankNotes.RemoveAt(noteToChange);
                            if (curr == VISEConst.Currencies.cWon) {
                                alternateBankNotes.Insert(noteToChange, 1);
                                alternateBankNotes.Insert(noteToChange, 1);
                                alternateBankNotes.Insert(noteToChange, 1);
                                alternateBankNotes.Insert(noteToChange, 1);
                                alternateBankNotes.Insert(noteToChange, 1);
                            } else {
                                alternateBankNotes.Insert(noteToChange, 2);
                                alternateBankNotes.Insert(noteToChange, 2);
                                alternateBankNotes.Insert(noteToChange, 1);
                            }
                        }
                    }
                    break;
                case 5:
                    noteToChange = indexOfAlternateNotes(2);
                    if (noteToChange > -1)
                    {
                        alternateBankNotes.RemoveAt(noteToChange);
                        alternateBankNotes.Insert(noteToChange, 1);
                        alternateBankNotes.Insert(noteToChange, 1);
                    }
                    break;
            }
        }

        // Splits only ever add notes, so an equal count means none happened, and null then marks
        // that there is no alternative. Otherwise the list is sorted largest first, which undoes
        // the out-of-order inserts.
        if (bankNotes.Count == alternateBankNotes.Count)
        {
            alternateBankNotes = null;
        }
        else
        {
            alternateBankNotes.Sort((x, y) => y.CompareTo(x));
        }
    }

    /// <summary>
    /// Copies references only. Both tasks share the same bankNotes and alternateBankNotes lists, so
    /// a change to a list through one task shows in the other.
    /// </summary>
    public VISEMoneyTask(VISEMoneyTask other) {
        this.moneyValue = other.moneyValue;
        this.operation = other.operation;
        this.secondValue = other.secondValue;
        this.bankNotes = other.bankNotes;
        this.alternateBankNotes = other.alternateBankNotes;
        }
}
