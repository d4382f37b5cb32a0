/*
 * Generates the card sequence for an n-back round from a level description. The constructor stores
 * the level and calls FillCardValueAndColor, which repeats whole attempts until one succeeds. Each
 * attempt shuffles a fresh full deck, then lays out five match/target pairs separated by filler
 * cards. For taskKind 0 and 3 the target is a copy of its match card. For the other kinds the
 * target is a different deck card that shares the match's colour or points, and the filler slots
 * are chosen so they form no unintended n-back pair.
 */
using System.Collections.Generic;
using UnityEngine;

public class NBack_Task
{
    public List<VIWOCardValueAndColor> cardValuesAndColors;
    /// <summary>
    /// Kept so that NumElementsToShow and each generation attempt can read the level's pause range,
    /// nBack distance and task kind.
    /// </summary>
    NBack_LevelDescr levelDescr;

    public int NumElementsToShow {
        get {
            // Unity's integer Range excludes its upper bound, hence the + 1. Each read draws a new
            // value, so with min 2 and max 5 it returns 2, 3, 4 or 5, and two reads may differ.
            return UnityEngine.Random.Range(levelDescr.nextEventMin, levelDescr.nextEventMax + 1);
        }
    }

    public NBack_Task(NBack_LevelDescr aLevelDescr)
    {
        levelDescr = aLevelDescr;
        FillCardValueAndColor();
    }

    /// <summary>
    /// Replaces cardValuesAndColors with a newly generated sequence, so calling this again
    /// regenerates the whole round.
    /// </summary>
    public void FillCardValueAndColor()
    {
        // Stays false until an attempt places all five pairs and fills every placeholder; only
        // then does the do-while end, and the number of retries has no cap.
        bool bFoundSolution = false;
        do
        {
            // Each attempt starts from a complete new deck, so the cards used by a failed attempt
            // are available again to the next one.
            List<VIWOCardValueAndColor> tmpCardValuesAndColors = new List<VIWOCardValueAndColor>();
            
            for (int i = 0; i < VIWOConst.maxNumCards; i++)
            {
                VIWOCardValueAndColor vcvac = new VIWOCardValueAndColor(i / 4 + 2, (VIWOCardValueAndColor.CardColor)(i % 4), levelDescr.showPoints);
                tmpCardValuesAndColors.Add(vcvac);
            }
            // Makes twice as many random swaps as there are cards; ExchangeCardValuesAndColors
            // ignores draws with equal indices.
            for (int i = 0; i < 2 * tmpCardValuesAndColors.Count; i++)
            {
                int idx1 = UnityEngine.Random.Range(0, tmpCardValuesAndColors.Count);
                int idx2 = UnityEngine.Random.Range(0, tmpCardValuesAndColors.Count);
                ExchangeCardValuesAndColors(tmpCardValuesAndColors, idx1, idx2);
            }

            // Starting a new list here means a failed attempt leaves no partial sequence behind.
            cardValuesAndColors = new List<VIWOCardValueAndColor>();

            bFoundSolution = true;
            // Identity mode: the target repeats its match card exactly. Every deck card has a
            // distinct value and colour pair, so a filler drawn from the deck can never repeat a
            // match by accident.
            if (levelDescr.taskKind == 0 || levelDescr.taskKind == 3)
            {        
                //simple n-back case: puts simply chained elements
                for (int i = 0; i < 5; i++)
                {
                    // random from nextEveNe: next element
                    int numPauseCards = UnityEngine.Random.Range(levelDescr.nextEventMin, levelDescr.nextEventMax + 1);
                    Debug.Log("numPauseCards = " + numPauseCards);
                    // Each round takes numPauseCards + 1 cards from the front of the deck, plus
                    // one more for 2-back. With the table's maximum of 5 pause cards and 2-back,
                    // that is 7 per round, or 35 for five rounds, before the two closing cards.
                    for (int j = 0; j < numPauseCards; j++)
                    {
                        cardValuesAndColors.Add(tmpCardValuesAndColors[0]);
                        tmpCardValuesAndColors.RemoveAt(0);
                    }
                    VIWOCardValueAndColor vcToMatch = tmpCardValuesAndColors[0];
                    tmpCardValuesAndColors.RemoveAt(0);
                    vcToMatch.cardType = VIWOCardValueAndColor.CardType.ctMatch;
                    cardValuesAndColors.Add(vcToMatch);

                    // The extra filler puts the target nBack positions after its match. With two
                    // pause cards, 1-back gives pause, pause, match, target, and 2-back gives
                    // pause, pause, match, filler, target.
                    if (levelDescr.nBack == 2)
                    {
                        //2-back has to be skipped
                        cardValuesAndColors.Add(tmpCardValuesAndColors[0]);
                        tmpCardValuesAndColors.RemoveAt(0);
                    }

                    // A new object built from the match card, so marking it ctTarget leaves the
                    // match card's ctMatch type unchanged.
                    VIWOCardValueAndColor vcTarget = new VIWOCardValueAndColor(vcToMatch);
                    vcTarget.cardType = VIWOCardValueAndColor.CardType.ctTarget;
                    cardValuesAndColors.Add(vcTarget);
                }
                // Two more deck cards close the sequence after the fifth target.
                cardValuesAndColors.Add(tmpCardValuesAndColors[0]);
                cardValuesAndColors.Add(tmpCardValuesAndColors[1]);
            }
            else
            {
                //complicated n-back
                for (int i = 0; i < 5; i++)
                {
                    // random from nextEveNe: next element
                    int numPauseCards = UnityEngine.Random.Range(levelDescr.nextEventMin, levelDescr.nextEventMax + 1);
                    Debug.Log("numPauseCards = " + numPauseCards);
                    // In this mode the pauses are ctEmpty placeholders with a fixed dummy value
                    // and colour; real deck cards replace them once all five pairs are placed.
                    for (int j = 0; j < numPauseCards; j++)
                    {
                        cardValuesAndColors.Add(new VIWOCardValueAndColor(2, VIWOCardValueAndColor.CardColor.ccDiamonds,
                            levelDescr.showPoints, VIWOCardValueAndColor.CardType.ctEmpty));
                    }
                    if (tmpCardValuesAndColors.Count == 0)
                    {
                        //no simple targets more, start next attempt
                        bFoundSolution = false;
                        break;
                    }
                    VIWOCardValueAndColor vcToMatch = tmpCardValuesAndColors[0];
                    tmpCardValuesAndColors.RemoveAt(0);
                    vcToMatch.cardType = VIWOCardValueAndColor.CardType.ctMatch;
                    cardValuesAndColors.Add(vcToMatch);

                    if (levelDescr.nBack == 2)
                    {
                        //2-back has to be skipped
                        cardValuesAndColors.Add(new VIWOCardValueAndColor(2, VIWOCardValueAndColor.CardColor.ccDiamonds,
                            levelDescr.showPoints, VIWOCardValueAndColor.CardType.ctEmpty));
                    }
                    VIWOCardValueAndColor vcTarget = null;
                    foreach(VIWOCardValueAndColor vc in tmpCardValuesAndColors)
                    {
                        // Kinds 1 and 4 pair cards by colour; every other kind that reaches this
                        // branch (2 and 5 in the table) pairs them by points. The first remaining
                        // deck card that qualifies becomes the target.
                        if(levelDescr.taskKind == 1 || levelDescr.taskKind == 4)
                        {
                            if(vcToMatch.cardColor == vc.cardColor)
                            {
                                vcTarget = vc;
                            }
                        }
                        else
                        {
                            if(vcToMatch.cardPoints == vc.cardPoints)
                            {
                                vcTarget = vc;
                            }
                        }
                        if(vcTarget != null)
                        {
                            break;
                        }
                    }
                    if (vcTarget == null)
                    {
                        //no targets more, start next attempt
                        bFoundSolution = false;
                        break;
                    }
                    // Removing the target from the deck stops it from being reused later as a
                    // match, target or filler.
                    vcTarget.cardType = VIWOCardValueAndColor.CardType.ctTarget;
                    cardValuesAndColors.Add(vcTarget);
                    tmpCardValuesAndColors.Remove(vcTarget);
                }
                if (bFoundSolution)
                {
                    // Two placeholders after the last target match the two closing cards of
                    // identity mode.
                    cardValuesAndColors.Add(new VIWOCardValueAndColor(2, VIWOCardValueAndColor.CardColor.ccDiamonds,
                        levelDescr.showPoints, VIWOCardValueAndColor.CardType.ctEmpty));
                    cardValuesAndColors.Add(new VIWOCardValueAndColor(2, VIWOCardValueAndColor.CardColor.ccDiamonds,
                        levelDescr.showPoints, VIWOCardValueAndColor.CardType.ctEmpty));

                    // Fills placeholders from left to right. The slot nBack places back has
                    // therefore already been replaced by a real card when this slot is checked. A
                    // placeholder nBack places ahead is ignored here and is checked later from its
                    // own side.
                    for (int i = 0; i < cardValuesAndColors.Count; i++)
                    {
                        if(cardValuesAndColors[i].cardType == VIWOCardValueAndColor.CardType.ctEmpty)
                        {
                            //switch with better card
                            List<VIWOCardValueAndColor.CardColor> avoidCardColors = new List<VIWOCardValueAndColor.CardColor>();
                            List<int> avoidCardPoints = new List<int>();
                            // Example: with nBack 2 in colour mode, slot 7 with a colour 1 card at
                            // slot 5 and a colour 3 match at slot 9 may only take a colour 0 or
                            // colour 2 card. This keeps a filler from forming an extra n-back pair
                            // with either neighbour.
                            int indexOfVcToAvoid = i - levelDescr.nBack;
                            int indexOfVcToAvoid2 = i + levelDescr.nBack;
                            if(levelDescr.taskKind == 1 || levelDescr.taskKind == 4)
                            {
                                if (indexOfVcToAvoid >= 0)
                                {
                                    avoidCardColors.Add(cardValuesAndColors[indexOfVcToAvoid].cardColor);
                                }
                                if (indexOfVcToAvoid2 < cardValuesAndColors.Count
                                    && cardValuesAndColors[indexOfVcToAvoid2].cardType != VIWOCardValueAndColor.CardType.ctEmpty)
                                {
                                    avoidCardColors.Add(cardValuesAndColors[indexOfVcToAvoid2].cardColor);
                                }
                            }
                            else
                            {
                                if (indexOfVcToAvoid >= 0)
                                {
                                    avoidCardPoints.Add(cardValuesAndColors[indexOfVcToAvoid].cardPoints);
                                }
                                if (indexOfVcToAvoid2 < cardValuesAndColors.Count
                                    && cardValuesAndColors[indexOfVcToAvoid2].cardType != VIWOCardValueAndColor.CardType.ctEmpty)
                                {
                                    avoidCardPoints.Add(cardValuesAndColors[indexOfVcToAvoid2].cardPoints);
                                }
                            }
                            VIWOCardValueAndColor vcTarget = null;
                            foreach (VIWOCardValueAndColor vc in tmpCardValuesAndColors)
                            {
                                // Only one of the two avoid lists is filled for a given kind, so
                                // the check on the empty list always passes; the first deck card
                                // that clears both checks is used.
                                if(!avoidCardColors.Contains(vc.cardColor) && !avoidCardPoints.Contains(vc.cardPoints))
                                {
                                    vcTarget = vc;
                                    break;
                                }
                            }
                            if(vcTarget == null)
                            {
                                //no card more, start next attempt
                                bFoundSolution = false;
                                break;
                            }
                            cardValuesAndColors[i] = vcTarget;
                            tmpCardValuesAndColors.Remove(vcTarget);
                        }
                    }
                }
            }

            // A failed attempt is logged as an error and the loop regenerates everything from
            // scratch; a success logs how many deck cards were left unused.
            if (!bFoundSolution)
            {
                Debug.LogError("Sorting cards n-back, no solution found, next trial...");
            }
            else
            {
                Debug.Log("unbenutzte Karten: " + tmpCardValuesAndColors.Count);
            }
        } while (!bFoundSolution);
    }


    /// <summary>
    /// Swaps two entries in place, and does nothing when either index is out of range or both
    /// indices are equal.
    /// </summary>
    private void ExchangeCardValuesAndColors(List<VIWOCardValueAndColor> cardList, int idx1, int idx2)
    {
        if (idx1 >= 0 && idx2 >= 0 && idx1 < cardList.Count && idx2 < cardList.Count && idx1 != idx2)
        {
            VIWOCardValueAndColor tmpVcc = cardList[idx1];
            cardList[idx1] = cardList[idx2];
            cardList[idx2] = tmpVcc;
        }
    }

    public int NumCards {
        get {
            // Returns zero when there is no list; after construction it is the length of the
            // generated sequence.
            if (cardValuesAndColors == null)
            {
                return 0;
            }
            return cardValuesAndColors.Count;
        }
    }
}
