/*
 * Builds one round of the card-stack question task. The constructor picks how many cards to deal
 * and which question to ask. It then reshuffles a full deck until CheckIfCardsMatchToQuestion
 * finds a deal the question answers with exactly one slot, and finally keeps only the first
 * cardsOnStack cards. The check deals the first numElementsToShow cards round-robin into
 * cardstacks slots. As a side effect it sets correctSlotNo and, for the colour question,
 * wantedColor, which callers read afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class VerbAG_Task
{
    public List<VIWOCardValueAndColor> cardValuesAndColors;
    /// <summary>
    /// The working deal, rebuilt by each check; slot i holds the cards dealt to it, in dealing
    /// order.
    /// </summary>
    private List<List<VIWOCardValueAndColor>> cardValuesAndColorsPerSlot;
    /// <summary>
    /// Index of the slot that answers the question, written by CheckIfCardsMatchToQuestion; it is
    /// -1 only briefly during the colour search.
    /// </summary>
    public int correctSlotNo;

    public VIWOCardValueAndColor.CardColor wantedColor;
    /// <summary>
    /// Number of cards dealt into the slots; it is drawn once in the constructor and reused by
    /// every reshuffle check.
    /// </summary>
    public int numElementsToShow;
    public VIWOConst.LayoutKind layoutKind = VIWOConst.LayoutKind.horizontal;
    public enum QuestionKind { askMaxPoints, askMinPoints, askColor, askMaxPointsSum, askMinPointsSum }
    public QuestionKind questionKind = QuestionKind.askColor;

    public VerbAG_Task(VerbAG_LevelDescr levelDescr)
    {
        // Scales the level's range by the cards per slot: with min 2, max 4 and two cards per slot
        // the draw is 4 to 8, and the + 1 makes the upper bound reachable.
        numElementsToShow = UnityEngine.Random.Range(
            levelDescr.minShownElements * levelDescr.cardsPerSlot, 
            levelDescr.maxShownElements * levelDescr.cardsPerSlot + 1);
        cardValuesAndColors = new List<VIWOCardValueAndColor>();
        // taskKind 0 and 2 draw one of the first three question kinds, and 3 draws one of the two
        // sum kinds, since Range excludes its upper bound; any other kind keeps the default
        // askColor.
        switch (levelDescr.taskKind)
        {
            case 0:
            case 2:
                questionKind = (QuestionKind)Random.Range(0, 3);
                break;
            case 3:
                questionKind = (QuestionKind)Random.Range(3, 5);
                break;
        }

        for (int i = 0; i < VIWOConst.maxNumCards; i++)        
        {            
            VIWOCardValueAndColor vcvac = new VIWOCardValueAndColor(i / 4 + 2, (VIWOCardValueAndColor.CardColor)(i % 4), true);
            cardValuesAndColors.Add(vcvac);
        }
        // Reshuffles the whole deck until the first numElementsToShow cards form an unambiguous
        // deal; there is no retry cap.
        do
        {
            for (int i = 0; i < 2 * cardValuesAndColors.Count; i++)
            {
                int idx1 = UnityEngine.Random.Range(0, cardValuesAndColors.Count);
                int idx2 = UnityEngine.Random.Range(0, cardValuesAndColors.Count);
                if (idx1 != idx2)
                {
                    VIWOCardValueAndColor tmpVcc = cardValuesAndColors[idx1];
                    cardValuesAndColors[idx1] = cardValuesAndColors[idx2];
                    cardValuesAndColors[idx2] = tmpVcc;
                }
            }
        } while (!CheckIfCardsMatchToQuestion(levelDescr));

        // Keeps only the first cardsOnStack cards. This throws if cardsOnStack exceeds the deck
        // size, and the checked deal stays inside the kept cards only while numElementsToShow is
        // at most cardsOnStack.
        cardValuesAndColors.RemoveRange(
            levelDescr.cardsOnStack,
            cardValuesAndColors.Count - levelDescr.cardsOnStack);

        // One visible card per slot uses the circle layout; any other count uses the horizontal
        // row.
        if(levelDescr.cardsPerSlot == 1)
        {
            layoutKind = VIWOConst.LayoutKind.circle;
        }
        else
        {
            layoutKind = VIWOConst.LayoutKind.horizontal;
        }
    }

    private bool CheckIfCardsMatchToQuestion(VerbAG_LevelDescr levelDescr)
    {
        // Rebuilt on every call so that each reshuffle is judged on its own deal.
        cardValuesAndColorsPerSlot = new List<List<VIWOCardValueAndColor>>();
        for (int i = 0; i < levelDescr.cardstacks; i++)
        {
            List<VIWOCardValueAndColor> tmpList = new List<VIWOCardValueAndColor>();
            cardValuesAndColorsPerSlot.Add(tmpList);
        }
        for (int i = 0; i < numElementsToShow; i++)
        {
            // Round-robin deal: with 3 slots and 7 cards, slot 0 gets cards 0, 3 and 6, slot 1
            // gets 1 and 4, and slot 2 gets 2 and 5. The last card added to a slot is its top
            // card.
            cardValuesAndColorsPerSlot[i % levelDescr.cardstacks].Add(cardValuesAndColors[i]);
        }
        switch (questionKind)
        {
            case QuestionKind.askMaxPoints:
                correctSlotNo = 0;
                int currentMax = 0;
                for (int i = 0; i < levelDescr.cardstacks; i++)
                {
                    for (int j = 0; j < levelDescr.cardsPerSlot; j++)
                    {
                        // Reads the slot's top cardsPerSlot cards by counting down from its end;
                        // every slot must hold at least cardsPerSlot cards, or the index goes
                        // negative.
                        int tmpPoints = cardValuesAndColorsPerSlot[i][cardValuesAndColorsPerSlot[i].Count - (j + 1)].cardPoints;
                        // A card equal to the highest value seen so far rejects the deal, so an
                        // accepted deal has exactly one highest visible card. With top cards 7, 11
                        // and 9 the answer is slot 1.
                        if (currentMax == tmpPoints)
                        {
                            return false;
                        }
                        if (currentMax < tmpPoints)
                        {
                            correctSlotNo = i;
                            currentMax = tmpPoints;
                        }
                    }
                }
                return true;
            case QuestionKind.askMinPoints:
                correctSlotNo = 0;
                // Starts at 12 and rejects the deal as soon as a card equals the lowest value seen
                // so far; the slot holding the lowest visible card becomes the answer.
                int currentMin = 12;
                for (int i = 0; i < levelDescr.cardstacks; i++)
                {
                    for (int j = 0; j < levelDescr.cardsPerSlot; j++)
                    {
                        int tmpPoints = cardValuesAndColorsPerSlot[i][cardValuesAndColorsPerSlot[i].Count - (j + 1)].cardPoints;
                        if (currentMin == tmpPoints)
                        {
                            return false;
                        }
                        if (currentMin > tmpPoints)
                        {
                            correctSlotNo = i;
                            currentMin = tmpPoints;
                        }
                    }
                }
                return true;
            case QuestionKind.askColor:
                int[] colorCount = new int[4];
                for (int i = 0; i < colorCount.Length; i++)
                {
                    colorCount[i] = 0;
                }
                for (int i = 0; i < levelDescr.cardstacks; i++)
                {
                    for (int j = 0; j < levelDescr.cardsPerSlot; j++)
                    {
                        int cardColor = (int)cardValuesAndColorsPerSlot[i][cardValuesAndColorsPerSlot[i].Count - (j + 1)].cardColor;
                        colorCount[cardColor]++;
                    }
                }
                // Only colours shown exactly once can be asked for, because the answer must point
                // to a single slot; visible colours 1, 1 and 2 leave only colour 2.
                List<int> chooseableColors = new List<int>();
                for (int i = 0; i < colorCount.Length; i++)
                {
                    if (colorCount[i] == 1)
                    {
                        chooseableColors.Add(i);
                    }
                }
                if (chooseableColors.Count == 0)
                {
                    return false;
                }
                correctSlotNo = -1;
                wantedColor = (VIWOCardValueAndColor.CardColor)
                    chooseableColors[Random.Range(0, chooseableColors.Count)];
                // Finds the one slot showing the chosen colour; the inner break leaves the card
                // loop, and the check below then leaves the slot loop.
                for (int i = 0; i < levelDescr.cardstacks; i++)
                {
                    for (int j = 0; j < levelDescr.cardsPerSlot; j++)
                    {
                        if(cardValuesAndColorsPerSlot[i][cardValuesAndColorsPerSlot[i].Count - (j + 1)].cardColor == wantedColor)
                        {
                            correctSlotNo = i;
                            break;
                        }
                    }
                    if(correctSlotNo != -1)
                    {
                        break;
                    }
                }
                return true;
            case QuestionKind.askMaxPointsSum:
            case QuestionKind.askMinPointsSum:
                int[] pointSum = new int[levelDescr.cardstacks];
                for (int i = 0; i < pointSum.Length; i++)
                {
                    pointSum[i] = 0;
                }
                // Sums every card dealt to the slot, not just its visible top cards.
                for (int i = 0; i < levelDescr.cardstacks; i++)
                {
                    for (int j = 0; j < cardValuesAndColorsPerSlot[i].Count; j++)
                    {
                        int cardPoints = cardValuesAndColorsPerSlot[i][j].cardPoints;
                        pointSum[i] += cardPoints;
                    }
                }
                int maxPointSum;
                if (questionKind == QuestionKind.askMaxPointsSum)
                {
                    maxPointSum = Mathf.Max(pointSum);
                }
                else
                {
                    maxPointSum = Mathf.Min(pointSum);
                }
                // Accepts only when a single slot reaches the extreme sum, and that slot becomes
                // the answer. Sums of 20, 27 and 27 under askMaxPointsSum tie, which forces a
                // reshuffle.
                int numMaxes = 0;
                for (int i = 0; i < pointSum.Length; i++)
                {
                    if (pointSum[i] == maxPointSum)
                    {
                        numMaxes++;
                        correctSlotNo = i;
                    }
                }
                return (numMaxes == 1);
        }

        return true;
    }

    public int NumCards {
        get {
            if (cardValuesAndColors == null)
            {
                return 0;
            }
            return cardValuesAndColors.Count;
        }
    }
}
