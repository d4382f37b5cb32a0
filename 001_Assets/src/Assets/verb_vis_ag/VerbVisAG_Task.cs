/*
 * Builds one card-ordering round: a board of numCardPositions slots holding numCards cards with
 * distinct points, an optional number of empty cards, and null in every unused slot. The real
 * cards are sorted by points and numbered in clickOrder, then scattered among the empty cards and
 * nulls by random swaps.
 */
using System.Collections.Generic;
using UnityEngine;

public class VerbVisAG_Task
{
    public int posRandomSeed;
    public List<VIWOCardValueAndColor> cardValuesAndColors;

    public VerbVisAG_Task(VerbVisAG_LevelDescr levelDescr)
    {
        // Drawn before the generator is reseeded below, so its value does not follow from the
        // frame-based seed.
        posRandomSeed = UnityEngine.Random.Range(0, int.MaxValue);
        cardValuesAndColors = new List<VIWOCardValueAndColor>();
        for (int i = 0; i < levelDescr.numCardPositions; i++)
        {
            cardValuesAndColors.Add(null);
        }
        // Reseeds Unity's shared generator with the frame number. Tasks built in the same frame
        // therefore draw the same cards and layout, and later random calls elsewhere continue from
        // this seed.
        UnityEngine.Random.InitState(Time.frameCount);

        for (int i = 0; i < levelDescr.numCards; ) //don't increment i here, because card could already be occupied
        {
            VIWOCardValueAndColor vcvac;
            bool tryAgain = false;

            // Draws a value from 2 to 14 (the upper bound is excluded) and a colour from 0 to 3. A
            // card whose points repeat an earlier card's is discarded without advancing i, so
            // numCards must not exceed the number of distinct point values available, or the loop
            // never ends.
            vcvac = new VIWOCardValueAndColor(UnityEngine.Random.Range(2, 15), (VIWOCardValueAndColor.CardColor)(UnityEngine.Random.Range(0, 4)), true);
            if (i > 0)
            {
                //compare with other cardValuesAndColors to make sure none
                //with the same points is in the array
                for (int j = 0; j < i; j++)
                {
                    if (cardValuesAndColors[j].cardPoints == vcvac.cardPoints)
                    {
                        tryAgain = true;
                        break;
                    }
                }
            }
            if (tryAgain)
            {
                continue; //try again, card was occupied           
            }
            cardValuesAndColors[i] = vcvac;
            i++;
        }

        //sort by card points, ascending or descending
        if (levelDescr.sorting == 0)
        {
            // Nulls compare as larger, so in either order the real cards come first and the null
            // slots stay behind them.
            cardValuesAndColors.Sort(delegate (VIWOCardValueAndColor vc0, VIWOCardValueAndColor vc1)
            {
                if (vc0 != null && vc1 != null)
                {
                    return vc0.cardPoints - vc1.cardPoints;
                }
                return (vc0 == null ? 1 : 0) - (vc1 == null ? 1 : 0);
            });
        }
        else
        {
            cardValuesAndColors.Sort(delegate (VIWOCardValueAndColor vc0, VIWOCardValueAndColor vc1)
            {
                if (vc0 != null && vc1 != null)
                {
                    return vc1.cardPoints - vc0.cardPoints;
                }
                return (vc0 == null ? 1 : 0) - (vc1 == null ? 1 : 0);
            });
        }

        // After sorting, clickOrder 0 belongs to the lowest-point card when sorting is 0, and to
        // the highest-point card otherwise.
        for (int i = 0; i < levelDescr.numCards; i++)
        {
            cardValuesAndColors[i].clickOrder = i;
        }



        // Empty cards take the slots right after the real cards, so numCards plus the drawn count
        // must fit within numCardPositions.
        if (levelDescr.maxNumEmptyCards > 0)
        {
            int numEmptyCards = UnityEngine.Random.Range(levelDescr.minNumEmptyCards, levelDescr.maxNumEmptyCards + 1);
            for (int i = 0; i < numEmptyCards; i++)
            {
                cardValuesAndColors[levelDescr.numCards + i] =
                    new VIWOCardValueAndColor(2, VIWOCardValueAndColor.CardColor.ccDiamonds,
                    false, VIWOCardValueAndColor.CardType.ctEmpty);
            }
        }

        // Swaps across all positions; each card keeps its clickOrder while its slot changes.
        for (int i = 0; i < 2 * levelDescr.numCardPositions; i++)
        {
            int idx1 = UnityEngine.Random.Range(0, levelDescr.numCardPositions);
            int idx2 = UnityEngine.Random.Range(0, levelDescr.numCardPositions);
            if (idx1 != idx2)
            {
                VIWOCardValueAndColor tmpVcc = cardValuesAndColors[idx1];
                cardValuesAndColors[idx1] = cardValuesAndColors[idx2];
                cardValuesAndColors[idx2] = tmpVcc;
            }
        }
    }
}
