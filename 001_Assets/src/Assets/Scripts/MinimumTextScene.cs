/*
 * Property-only copy of a TextScene: its name and comment, plus one MinimumTextMarker for each
 * source marker in order, all tagged with the translator string handed in by MinimumTextPool.
 */
using System.Collections.Generic;

public class MinimumTextScene  {
    public string sceneName {get;set;}
    public string sceneComment {get;set;}
    public List<MinimumTextMarker> markers {get;set;}

    public MinimumTextScene() {
        sceneName = string.Empty;
        sceneComment = string.Empty;
        markers = new List<MinimumTextMarker>();
    }

    public MinimumTextScene(TextScene other, string aTranslator) {
        sceneName = other.sceneName;
        sceneComment = other.sceneComment;
        markers = new List<MinimumTextMarker>();
        foreach (var item in other.markers) {
            markers.Add(new MinimumTextMarker(item, aTranslator));
        }
    }
}
