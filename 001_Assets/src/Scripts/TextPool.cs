/*
 * Loads a localized text pool for one scene and locale, parses it into TextScene objects that hold
 * TextMarker entries, and exports it back to text. The constructor reads both the copy under the
 * persistent data path and the bundled resource, and keeps whichever carries the higher
 * TextAssetVersion. If the resource wins, it is first written over the persistent copy. Lookups go
 * from pool to scene to marker by name. ExportToString rebuilds the text with the version line
 * first, then the pool comment, then each scene.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/*===========================================================================
  Class TextPool
 ===========================================================================*/
public class TextPool
{
  public string directoryName;
  public string locale;
  public string sceneName;
  public List<TextScene> scenes;
  public string poolComment;
  public string translator;
  /// <summary>
  /// Parsed from the version marker line; stays 0 when the pool has no such line or its number does
  /// not parse.
  /// </summary>
  public int TextAssetVersion = 0;

  public const string TEXT_ASSET_VERSION_MARKER = "TextAssetVersion:";

  //-----------------------------------------------------------------------
  public bool WasEdited
  {
    get
    {
      bool r = false;
      // True as soon as any scene reports an edit; an empty scene list yields false.
      foreach (TextScene s in scenes)
      {
        if (s.WasEdited)
        {
          r = true;
          break;
        }
      }
      return r;
    }
  }

  //-----------------------------------------------------------------------
  string ReadPoolContentFromFile(out string poolName)
  {
    string text = null;

    // Builds persistentDataPath/directoryName/sceneName.locale.txt; when that file does not exist
    // the method returns null rather than throwing.
    poolName = Path.Combine(Application.persistentDataPath, directoryName);
    poolName = Path.Combine(poolName, sceneName + "." + locale + ".txt");
    Debug.Log($"ReadPoolContentFromFile: {poolName}");

    if (File.Exists(poolName))
    {
      StreamReader sr = File.OpenText(poolName);
      if (sr != null)
      {
        text = sr.ReadToEnd();
        sr.Close();
      }
      else
      {
        throw new Exception("can't open text: " + poolName);
      }
    }
    return text;
  }

  //-----------------------------------------------------------------------
  public static void WritePoolContentToFile(string aModuleName, string aSceneName, string aLocale, string poolContent)
  {
    string poolPath = Path.Combine(Application.persistentDataPath, aModuleName);
    // Creates the module folder if needed; File.CreateText then replaces any existing file of that
    // name.
    Directory.CreateDirectory(poolPath);

    string writeFileName = Path.Combine(poolPath, $"{aSceneName}.{aLocale}.txt");
    Debug.Log($"WritePoolContentToFile: {writeFileName}");
    StreamWriter sr = File.CreateText(writeFileName);
    sr.Write(poolContent);
    sr.Close();
  }

  //-----------------------------------------------------------------------
  public string ReadPoolContentFromResource(out string poolName)
  {
    string text = null;

    // Resources.Load takes a path without extension, so this is
    // Text/directoryName/sceneName.locale; a missing asset or a load exception both yield null.
    poolName = Path.Combine("Text", directoryName);
    poolName = Path.Combine(poolName, sceneName + "." + locale);
    Debug.Log($"ReadPoolContentFromResource: {poolName}");
    try
    {
      TextAsset asset = Resources.Load(poolName) as TextAsset;
      if (asset != null)
      {
        text = asset.ToString();
      }
    }
    catch (Exception e)
    {
      Debug.LogError($"{e.Message}");
    }
    return text;
  }

  //-----------------------------------------------------------------------
  string RemoveFirstLastNewline(string s)
  {
    // Strips at most one '\n' from each end, so "\na\n\n" becomes "a\n"; null or empty input is
    // returned unchanged.
    if (!string.IsNullOrEmpty(s) && s[0] == '\n')
    {
      s = s.Remove(0, 1);
    }
    if (!string.IsNullOrEmpty(s) && s[s.Length - 1] == '\n')
    {
      s = s.Remove(s.Length - 1);
    }
    return s;
  }

  //-----------------------------------------------------------------------
  public TextPool(string aSceneName, string aLocale)
  {
    directoryName = String.Empty;
    locale = String.Empty;
    sceneName = String.Empty;
    scenes = new List<TextScene>();
    poolComment = String.Empty;
    translator = "translator@texts.example";

    if (string.IsNullOrEmpty(aSceneName))
    {
      return;
    }

    // The first four characters of the scene name pick the folder, so the name needs at least four
    // characters or Substring throws; names whose prefix is in the list below share the HeadApp
    // folder.
    directoryName = aSceneName.Substring(0, 4);
    string[] serverModuleNames =
    {
      "Glob", "High", "IADL", "Logi", "Modu", "Pati", "Show", "Subs", "Them", "User", "Open"
    };
    foreach (string foldername in serverModuleNames)
    {
      if (foldername == directoryName)
      {
        directoryName = "HeadApp";
        break;
      }
    }

    sceneName = aSceneName;
    locale = aLocale;

    string text, poolName;
    text = ReadPoolContentFromFile(out poolName);
    // A missing file or a missing marker counts as version 0.
    int textAssetVersionFromFile = GetTextAssetVersion(text);
    string textAssetFromResource = ReadPoolContentFromResource(out string resPoolName);
    int textAssetVersionFromResource = GetTextAssetVersion(textAssetFromResource);
    // Only a strictly newer resource replaces the persistent copy: for example, file 3 and
    // resource 4 copies the resource over, while 4 and 4 keeps the file.
    if (textAssetVersionFromResource > textAssetVersionFromFile)
    {
      WritePoolContentToFile(directoryName, sceneName, locale, textAssetFromResource);
      poolName = resPoolName;
      text = textAssetFromResource;
    }
    if (string.IsNullOrEmpty(text))
    {
      Debug.LogError("unable to read textpool: " + poolName);
      return;
    }

    List<string> lines = new List<string>(text.Split(new char[] { '\n' }));

    for (int i = 0; i < lines.Count; i++)
    {
      // Trimming also removes a trailing '\r', so files with CRLF line endings parse like LF ones.
      lines[i] = lines[i].Trim();
    }

    TextScene scene = null;
    string lastSceneComment = String.Empty;

    for (int i = 0; i < lines.Count; i++)
    {
      // Blank lines are dropped from the list, and i steps back so the line that shifts into this
      // slot is still checked; blank lines inside a multi-line value are therefore lost.
      if (lines[i] == String.Empty)
      {
        lines.RemoveAt(i);
        i--;
      }
      else if (lines[i].ToLower().IndexOf(TEXT_ASSET_VERSION_MARKER.ToLower()) > -1)
      {
        TextAssetVersion = GetTextAssetVersion(lines[i]);
      }
      else if (lines[i][0] == '@')
      {
        scene = new TextScene(lines[i].Remove(0, 1));

        // When no ';' lines came directly before this scene marker, the last remaining line of
        // poolComment is moved off the pool comment and used as the scene comment, unless that
        // line contains the version marker.
        if (string.IsNullOrEmpty(lastSceneComment))
        {
          if (!string.IsNullOrEmpty(poolComment))
          {
            List<string> sl = new List<string>(poolComment.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
            if (sl != null && sl.Count > 0)
            {
              lastSceneComment = sl[sl.Count - 1];
              if (lastSceneComment.ToLower().IndexOf(TEXT_ASSET_VERSION_MARKER.ToLower()) == -1)
              {
                sl.RemoveAt(sl.Count - 1);
                poolComment = String.Join("\n", sl);
              }
            }
          }
        }

        scene.sceneComment = RemoveFirstLastNewline(lastSceneComment);
        lastSceneComment = String.Empty;
        AddScene(scene);
      }
      else if (scene == null)
        // vor dem ersten scene-marker stehen kommentare für die ganze textposl
      {
        string line = lines[i];
        // In this section a leading ';' is optional. Each kept line is stored in poolComment with
        // a trailing '\n', which ExportToString relies on to separate it from the first scene.
        if (line[0] == ';')
        {
          line = line.Remove(0, 1);
        }
        if (!string.IsNullOrEmpty(line))
        {
          poolComment = poolComment + line + "\n";
        }
      }
      else if (lines[i][0] == ';')
      {
        // Comment lines inside a scene build up until the next marker or scene marker takes them.
        string line = lines[i].Remove(0, 1);
        lastSceneComment = lastSceneComment + line + "\n";
      }
      else
      {
        string line = lines[i];
        // A value whose start marker has no end marker on the same line is extended with the
        // following lines, joined by '\n' and skipping ';' lines. This continues until the end
        // marker appears or the lines run out.
        if (line.IndexOf(TextParser.MULTI_LINE_START_MARKER) > -1 &&
            line.IndexOf(TextParser.MULTI_LINE_END_MARKER) == -1)
        {
          do
          {
            if (i + 1 >= lines.Count)
            {
              break;
            }
            i++;
            if (lines[i].Length > 0 && lines[i][0] != ';')
            {
              line = line + "\n" + lines[i];
            }
          } while (line.IndexOf(TextParser.MULTI_LINE_END_MARKER) == -1);
        }
        try
        {
          // The pending comment is cleared only after the marker is built, so when the TextMarker
          // constructor throws, the line is logged and skipped and its comment carries over to the
          // next marker.
          TextMarker marker = new TextMarker(line, scene.sceneName);
          marker.markerComment = RemoveFirstLastNewline(lastSceneComment);
          lastSceneComment = String.Empty;
          scene.AddMarker(marker);
        }
        catch (Exception e)
        {
          Debug.LogError(e.Message + " (" + line + ") ");
        }
      }
    }
  }
  //-----------------------------------------------------------------------
  public int NumWords
  {
    get
    {
      int n = 0;
      foreach (TextScene s in scenes)
      {
        n += s.NumWords;
      }
      return n;
    }
  }
  //-----------------------------------------------------------------------
  public TextMarker GetMarker(string aSubSceneName, string aMarkerName)
  {
    TextMarker marker = null; ;
    TextScene scene = GetScene(aSubSceneName);
    if (scene != null)
    {
      marker = scene.GetMarker(aMarkerName);
    }
    return marker;
  }
  //-----------------------------------------------------------------------
  public void AddScene(TextScene aScene)
  {
    scenes.Add(aScene);
  }
  //-----------------------------------------------------------------------
  public TextScene GetScene(string aSceneName)
  {
    // Matching is case-insensitive through SceneNameUpper, and the first match wins; a null name
    // throws here.
    aSceneName = aSceneName.ToUpper();
    foreach (TextScene s in scenes)
    {
      if (s.SceneNameUpper == aSceneName)
      {
        return s;
      }
    }
    return null;
  }
  //-----------------------------------------------------------------------
  public static int GetTextAssetVersion(string assetText)
  {
    int res = 0;
    if (!String.IsNullOrEmpty(assetText))
    {
      // Finds the marker case-insensitively and parses the text up to the next newline. For
      // example, "TextAssetVersion: 12\nabc" leaves " 12\nabc", which is cut to "12" and gives 12.
      // Text that does not parse gives 0.
      int pos = assetText.ToLower().IndexOf(TEXT_ASSET_VERSION_MARKER.ToLower());
      if (pos > -1)
      {
        string r = assetText.Remove(0, pos + TEXT_ASSET_VERSION_MARKER.Length);
        int posr = r.IndexOf('\n');
        if (posr > 0)
        {
          r = r.Remove(posr).Trim();
        }
        if (!int.TryParse(r, out res))
        {
          res = 0;
        }
      }
    }
    return res;
  }
  //-------------------------------------------------------------------
  public string ExportToString()
  {
    // Writes the version line first, so that GetTextAssetVersion can read it when the text is
    // loaded again.
    string txt = TEXT_ASSET_VERSION_MARKER + $"{TextAssetVersion}\n";
    txt = txt + poolComment;

    foreach (TextScene scene in scenes)
    {
      txt = txt + scene.ExportToString() + "\n";
    }

    // Only the single newline added after the last scene is removed.
    if (txt.Length > 0 && txt[txt.Length - 1] == '\n')
    {
      txt = txt.Remove(txt.Length - 1);
    }
    return txt;
  }

  //-----------------------------------------------------------------------
  public void CheckForMarkerLink(string sceneName, string markerName, out string otherModuleName, out string otherSceneName, out string otherMarkerName)
  {
    // When the marker is missing or its first variant is not a link, the names passed in are
    // returned unchanged and the module stays null.
    otherModuleName = null;
    otherSceneName = sceneName;
    otherMarkerName = markerName;
    TextMarker marker = GetMarker(sceneName, markerName);
    if (marker == null)
    {
      return;
    }
    string firstVariant = marker.FirstVariant;
    if (firstVariant.IndexOf('@') == 0)
    {
      firstVariant = firstVariant.Remove(0, 1);
      int atPos = firstVariant.IndexOf('@');
      if (atPos > 0)
      {
        otherModuleName = firstVariant.Substring(0, atPos);
        firstVariant = firstVariant.Remove(0, atPos + 1);
      }
      otherSceneName = firstVariant;
      int pointPos = firstVariant.IndexOf('.');
      if (pointPos > 0)
      {
        otherMarkerName = firstVariant.Substring(pointPos + 1);
        otherSceneName = firstVariant.Remove(pointPos);
      }
    }
  }
}
