/*
 * Property-only copy of a TextMarker's name, comment and variants, with a translator string and a
 * del flag that starts false.
 */
using System.Collections.Generic;

public class MinimumTextMarker  {
    public string mN {get;set;}
    public string mC {get;set;}
    public string tr {get;set;}
    public List<string> vs {get;set;}
    public bool del {get;set;}

    public MinimumTextMarker() {
        mN = string.Empty;
        mC = string.Empty;
        del = false;
        vs = new List<string>();
        tr = string.Empty;
    }

    public MinimumTextMarker(TextMarker other, string aTranslator) {
        mN = other.markerName;
        mC = other.markerComment;
        // Takes the marker's own list object, so later changes through either one show in both.
        vs = other.Variants;
        tr = aTranslator;
        del = false;
    }
}
