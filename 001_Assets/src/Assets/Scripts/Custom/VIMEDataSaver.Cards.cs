using System;

// VIME card table: size of the grid around the deck.
public partial class VIMEDataSaver
{
    // the deck lies in the middle of a square grid with the cards around it
    public int NumCols
    {
        get
        {
            int around = Math.Max(4, LevelDescription.numCardsAroundDeck);
            int side = 3;
            while (side * side - 1 < around)
                side += 2;
            return side;
        }
    }

    public int NumRows { get { return NumCols; } }
}
