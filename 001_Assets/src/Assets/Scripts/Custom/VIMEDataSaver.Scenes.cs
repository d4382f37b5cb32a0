// VIME scene state kept on the data saver: the current run and the card scripts the cards look at (runtime only, not inspector fields).
public partial class VIMEDataSaver
{
    public VIMETask trainingTask { get; set; }
    public VIMECardScript roundBtnScript { get; set; }
    public VIMECardScript visibleCardScript { get; set; }

    // idx >= 0: the card at that place (or coming in later); -1: the deck showing the category to find; -2: the deck without category
    public VIMECard Card(int idx)
    {
        if (idx == -2 || trainingTask == null)
            return new VIMECard(-1, -1);
        if (idx == -1)
            return trainingTask.deck.Count > 0 ? new VIMECard(trainingTask.deck[0]) : new VIMECard(-1, -1);
        return new VIMECard(trainingTask.cards[idx]);
    }

    public VIMECard SecondCard(int idx, int choice)
    {
        return new VIMECard(trainingTask.secondChoice[idx][choice]);
    }
}
