using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This is the base of exercise variants. It keeps the raw variant text and the owning script for
/// error reports.
/// </summary>
public class CommonVariant
{
    /// <summary>
    /// The string variant.
    /// </summary>
    public string variantText = "";

    /// <summary>
    /// The parent.
    /// </summary>
    public CommonAreaExerciseScript parent;

    /// <summary>
    /// Initializes a new instance of the <see cref="CommonVariant"/> class.
    /// </summary>
    /// <param name="aVariant">Variant.</param>
    /// <param name="aParent">Parent for error reporting.</param>
    public CommonVariant(string aVariant, CommonAreaExerciseScript aParent)
    {
        variantText = aVariant;
        parent = aParent;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CommonVariant"/> class.
    /// </summary>
    /// <param name="aVariant">Variant (will complete with semicolon between elements to usable string).</param>
    /// <param name="aParent">Parent.</param>
    public CommonVariant(List<string> aVariant, CommonAreaExerciseScript aParent)
    {
        variantText = "";
        if (aVariant != null)
        {
            foreach (string loopString in aVariant)
            {
                // Every element, the last one included, is followed by "; ". Example: ["a","b"]
                // gives "a; b; ", and a null list gives "".
                variantText += loopString + "; ";
            }
        }
        parent = aParent;
    }

    /// <summary>
    /// Determines whether a list has duplicates.
    /// </summary>
    /// <returns><c>true</c> if duplicates exist; otherwise, <c>false</c>.</returns>
    /// <param name="aList">list to check.</param>
    public bool HasDuplicates(List<string> aList)
    {
        if (aList != null)
        {
            // HashSet.Add returns false for a value already present. The default comparer is
            // case-sensitive, the check stops at the first repeat, and a null list counts as
            // having no duplicates.
            HashSet<string> list = new HashSet<string>();
            foreach (string loopString in aList)
            {
                if (!list.Add(loopString))
                {
                    //duplicated element found
                    return true;
                }
            }
        }
        return false;
    }
}
