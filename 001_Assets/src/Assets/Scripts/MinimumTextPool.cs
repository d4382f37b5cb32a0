/*
 * Builds a property-only copy of a TextPool. It makes one MinimumTextScene per source scene, and
 * each of those copies its markers in turn, passing the same translator string down to every
 * marker. The parameterless constructor instead gives an empty pool with textAssetVersion -1,
 * empty strings and no scenes.
 */
using System.Collections.Generic;
using UnityEngine;

public class MinimumTextPool {
    public int textAssetVersion {get;set;}
    public string moduleDir  {get;set;}
    public string locale  {get;set;}
    public string sceneFile  {get;set;}
    public string poolComment  {get;set;}
    public List<MinimumTextScene> scenes  {get;set;}

    public MinimumTextPool(TextPool other, string aTranslator) {
        textAssetVersion = other.TextAssetVersion;
        moduleDir = other.directoryName;
        locale = other.locale;
        sceneFile = other.sceneName;
        poolComment = other.poolComment;
        scenes = new List<MinimumTextScene>();
        foreach (var item in other.scenes) {
            scenes.Add(new MinimumTextScene(item, aTranslator));
        }
    }

    public MinimumTextPool() {
        textAssetVersion = -1;
        moduleDir = string.Empty;
        locale = string.Empty;
        sceneFile = string.Empty;
        poolComment = string.Empty;
        scenes = new List<MinimumTextScene>();
    }
 }
