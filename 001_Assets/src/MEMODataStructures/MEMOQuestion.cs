/*
 * Holds one question's text, format, answers and flags. It can copy another question's content,
 * test whether a multiple-choice question can be answered, trim its texts and compare content. A
 * new question is multiple choice with two empty answers, yes as the correct answer, and
 * datasetChanged true.
 */
using System;
using System.Collections.Generic;

namespace MEMODataStructures
{
    // one question about a photo: yes/no, true/false, or multiple choice with Answers[0] the correct answer
    public class MEMOQuestion : IEquatable<MEMOQuestion>
    {
        public enum QuestionFormat { QFYesNo, QFTrueFalse, QFMultipleChoice }

        public string TheQuestion { get; set; }
        public QuestionFormat QFormat { get; set; }
        public List<string> Answers { get; set; }
        public bool YesIsCorrect { get; set; }
        public bool IsDifficult { get; set; }

        /// <summary>
        /// The property setters do not touch this flag.
        /// </summary>
        public bool datasetChanged;
        public bool markedToDelete;

        public MEMOQuestion()
        {
            TheQuestion = string.Empty;
            QFormat = QuestionFormat.QFMultipleChoice;
            // With two empty answers, a new question is IsEmpty until both are written.
            Answers = new List<string> { string.Empty, string.Empty };
            YesIsCorrect = true;
            datasetChanged = true;
        }

        public MEMOQuestion(MEMOQuestion src) { CopyFrom(src); }

        public void CopyFrom(MEMOQuestion src)
        {
            TheQuestion = src.TheQuestion;
            QFormat = src.QFormat;
            // The answer list is copied, so edits to the copy's answers do not reach src.
            Answers = new List<string>(src.Answers);
            YesIsCorrect = src.YesIsCorrect;
            IsDifficult = src.IsDifficult;
            datasetChanged = src.datasetChanged;
            markedToDelete = src.markedToDelete;
        }

        // a question the user cannot answer: multiple choice needs a correct and at least one wrong answer
        public bool IsEmpty
        {
            get
            {
                // Yes/no and true/false questions never count as empty, whatever Answers holds.
                if (QFormat != QuestionFormat.QFMultipleChoice)
                    return false;
                return Answers.Count < 2 || Answers.Exists(string.IsNullOrEmpty);
            }
        }

        // trims the texts and drops empty wrong answers beyond the first one
        public void Trim()
        {
            TheQuestion = (TheQuestion ?? string.Empty).Trim();
            for (int i = 0; i < Answers.Count; i++)
                Answers[i] = (Answers[i] ?? string.Empty).Trim();
            // The loop stops at index 2, so the correct answer and the first wrong answer always
            // stay, even when empty. Example: A, empty, C, empty becomes A, empty, C.
            for (int i = Answers.Count - 1; i >= 2; i--)
                if (Answers[i].Length == 0)
                    Answers.RemoveAt(i);
        }

        public bool Equals(MEMOQuestion other)
        {
            if (ReferenceEquals(other, null))
                return false;
            // datasetChanged is not compared, so a changed and an unchanged question with the same
            // content are equal.
            return TheQuestion == other.TheQuestion && QFormat == other.QFormat && YesIsCorrect == other.YesIsCorrect
                && IsDifficult == other.IsDifficult && markedToDelete == other.markedToDelete
                && System.Linq.Enumerable.SequenceEqual(Answers, other.Answers);
        }
    }
}
