/*
 * Builds a freshly shuffled full deck for one round: the constructor creates VIWOConst.maxNumCards
 * cards in value-then-colour order and mixes them with random pairwise swaps. NumCards reports the
 * deck size, or zero when there is no list.
 */
using System.Collections.Generic;
using UnityEngine;

public class Game17and4_Task
{
    public List<VIWOCardValueAndColor> cardValuesAndColors;
    private List<List<VIWOCardValueAndColor>> cardValuesAndColorsPerSlot;
    public int correctSlotNo;

    public VIWOCardValueAndColor.CardColor wantedColor;
    public string wantedColorString {
        get {
            // Picks the entry at the enum's integer position, so the enum order has to match these
            // four names; a value outside 0 to 3 throws.
            return new string[] { "Karo", "Herz", "Pik", "Kreuz" }[(int)wantedColor];
        }
    }

    public Game17and4_Task(Game17and4_LevelDescr levelDescr)
    {
        cardValuesAndColors = new List<VIWOCardValueAndColor>();
        for (int i = 0; i < VIWOConst.maxNumCards; i++)
        {
            // Card i gets value i / 4 + 2 and colour i % 4, so each value appears once per colour;
            // for example, i = 5 gives value 3 with colour 1.
            VIWOCardValueAndColor vcvac = new VIWOCardValueAndColor(i / 4 + 2, (VIWOCardValueAndColor.CardColor)(i % 4), false);
            cardValuesAndColors.Add(vcvac);
        }
        // Makes twice as many random swaps as there are cards; a draw that picks the same index
        // twice is skipped.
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
