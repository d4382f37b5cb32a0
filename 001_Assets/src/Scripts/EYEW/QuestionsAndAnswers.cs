using System.Collections.Generic;

// One question asked after an EYEW scene, with its answers; yes/no questions answer with AnserYes/AnserNo.
public class QuestionsAndAnswers
{
    public string question = "";
    public List<string> answers = new List<string>();
    public int correctAnswerNo;
    public bool answerYesNo;
    public bool questionWithSound;

    public int AnserYes { get { return 0; } }
    public int AnserNo { get { return 1; } }

    // random order of the answers (the scene's seeded random), the correct one followed
    public void ShuffleAnswers()
    {
        if (answerYesNo || answers == null || answers.Count < 2)
            return;
        string correct = correctAnswerNo >= 0 && correctAnswerNo < answers.Count ? answers[correctAnswerNo] : null;
        for (int i = answers.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            var t = answers[i]; answers[i] = answers[j]; answers[j] = t;
        }
        if (correct != null)
            correctAnswerNo = answers.IndexOf(correct);
    }
}
