/// <summary>
/// Holds a card's category, its index within that category and its state; an index of -1 marks the
/// stack card and starts in deck state, and any other index starts covered.
/// </summary>
public class VIMECard {
    public enum CardState { deck = 0, covered = 1, rotating = 2, visible = 3, away = 4, memorize = 5, withButton = 6 }
    public CardState cardState;
    public int category;
    public int idxAtCategory;

    public VIMECard(int cat, int idx) {
        category = cat;
        idxAtCategory = idx;
        if (idxAtCategory == -1) {
            cardState = CardState.deck;
        } else {
            cardState = CardState.covered;
        }
    }
    public VIMECard(VIMECard other) {
        cardState = other.cardState;
        category = other.category;
        idxAtCategory = other.idxAtCategory;
    }
}
