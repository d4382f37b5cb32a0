/*
 * Turns one semicolon-separated level string, such as an entry of VIMEConst.Levels, into typed
 * fields. It needs exactly 13 parts in fixed order, and each flag is true when its number is
 * greater than zero.
 */
using UnityEngine;

public class VIME_LevelDescription {
    public int numCardsOnDeck;
    public int numCategories;
    public int numCardsAroundDeck;
    public bool withFrame;
    public int instructionKind;
    public bool replaceCards;
    public bool deckStayAtError;
    public bool memorizeCardsUpfront;
    public int secondChoiceCount;
    public int levelDownErrors;
    public int levelUpErrors;
    public int gamepointsPerCard;
    public int levelUpInstructionNo;

    /// <summary>
    /// int.Parse accepts the padding spaces, so " 2" gives 2, and a part that is not a number
    /// throws a FormatException.
    /// </summary>
    public VIME_LevelDescription(string s) {
        string[] p = s.Split(';');
        if (p.Length != 13) {
            throw new System.ArgumentOutOfRangeException("VIME_LevelDescription hasn't 13 parts");
        }
        numCardsOnDeck = int.Parse(p[0]);
        numCategories = int.Parse(p[1]);
        numCardsAroundDeck = int.Parse(p[2]);
        withFrame = int.Parse(p[3]) > 0;
        instructionKind = int.Parse(p[4]);
        replaceCards = int.Parse(p[5]) > 0;
        deckStayAtError = int.Parse(p[6]) > 0;
        memorizeCardsUpfront = int.Parse(p[7]) > 0;
        secondChoiceCount = int.Parse(p[8]);
        levelDownErrors = int.Parse(p[9]);
        levelUpErrors = int.Parse(p[10]);
        gamepointsPerCard = int.Parse(p[11]);
        levelUpInstructionNo = int.Parse(p[12]);
    }
}
