using System.Collections.Generic;
using UnityEngine;

// One VIME level run: the deck (categories to find, top first), the cards on the table (grid places first,
// then the cards that replace found ones) and, per place, the pictures offered as second choice.
public class VIMETask
{
    public List<VIMECard> deck = new List<VIMECard>();
    public List<VIMECard> cards = new List<VIMECard>();
    public List<List<VIMECard>> secondChoice = new List<List<VIMECard>>();
    public List<int> secondChoiceIdx = new List<int>();

    public VIMETask()
    {
        var DS = VIMEDataSaver.instance;
        var ld = DS.LevelDescription;
        int places = DS.NumRows * DS.NumCols - 1 - (ld.numCardsAroundDeck == 4 ? 4 : 0);

        // the categories of this run and the pictures each one has
        var categories = new List<int>();
        for (int c = 0; c < VIMEConst.GroupResNames.Length; c++)
            categories.Add(c);
        Shuffle(categories);
        categories = categories.GetRange(0, Mathf.Clamp(ld.numCategories, 1, categories.Count));
        var freePictures = new Dictionary<int, List<int>>();
        foreach (int c in categories)
            freePictures[c] = Shuffled(NumPictures(c));

        // the cards to find: every category at least once, then at random
        var toFind = new List<VIMECard>();
        for (int i = 0; i < ld.numCardsOnDeck; i++)
        {
            int cat = i < categories.Count ? categories[i] : categories[Random.Range(0, categories.Count)];
            toFind.Add(new VIMECard(cat, TakePicture(freePictures, cat)));
        }
        Shuffle(toFind);

        // on the table: as many cards to find as there are places around the deck, the other places stay empty
        int onTable = Mathf.Min(Mathf.Min(ld.numCardsAroundDeck, places), toFind.Count);
        var table = new List<VIMECard>(toFind.GetRange(0, onTable));
        while (table.Count < places)
            table.Add(new VIMECard(-1, 0));
        var firstCards = new List<VIMECard>(table.GetRange(0, onTable));
        Shuffle(table);
        cards.AddRange(table);
        // the rest come in one by one, each in the place of a found card
        var later = toFind.GetRange(onTable, toFind.Count - onTable);
        cards.AddRange(later);

        // deck order: the cards on the table first, then the ones coming in (so the top one is always findable)
        Shuffle(firstCards);
        foreach (var c in firstCards)
            deck.Add(new VIMECard(c.category, -1));
        foreach (var c in later)
            deck.Add(new VIMECard(c.category, -1));

        // second choice: other pictures of the same category, the right one among them
        for (int p = 0; p < cards.Count; p++)
        {
            var card = cards[p];
            var choice = new List<VIMECard>();
            int right = 0;
            if (card.category > -1 && ld.secondChoiceCount > 0)
            {
                var others = Shuffled(NumPictures(card.category));
                others.Remove(card.idxAtCategory);
                right = Random.Range(0, ld.secondChoiceCount);
                for (int k = 0, o = 0; k < ld.secondChoiceCount; k++)
                    choice.Add(k == right || others.Count == 0 ? new VIMECard(card.category, card.idxAtCategory)
                                                               : new VIMECard(card.category, others[o++ % others.Count]));
            }
            else
                choice.Add(new VIMECard(card.category, card.idxAtCategory));
            // an empty place has no picture to memorize
            foreach (var c in choice)
                if (c.category > -1)
                    c.cardState = VIMECard.CardState.memorize;
            secondChoice.Add(choice);
            secondChoiceIdx.Add(right);
        }
    }

    static int NumPictures(int category)
    {
        return Mathf.Max(1, Resources.LoadAll<Sprite>("Sprites/VIME/" + VIMEConst.GroupResNames[category]).Length);
    }

    static int TakePicture(Dictionary<int, List<int>> free, int category)
    {
        var list = free[category];
        if (list.Count == 0)
            list.AddRange(Shuffled(NumPictures(category)));
        int idx = list[0];
        list.RemoveAt(0);
        return idx;
    }

    static List<int> Shuffled(int n)
    {
        var l = new List<int>();
        for (int i = 0; i < n; i++)
            l.Add(i);
        Shuffle(l);
        return l;
    }

    static void Shuffle<T>(List<T> l)
    {
        for (int i = l.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T t = l[i]; l[i] = l[j]; l[j] = t;
        }
    }
}
