/*
 * Fetches machine translations of a text from Google translation endpoints and returns the result
 * through callbacks, so callers run these methods as Unity coroutines. Both request paths join the
 * translated segments in order. They then pass the joined text through CheckFormating, which
 * removes spaces the translation put into rich-text tags and format placeholders. Most of those
 * repairs are only applied when the source text holds the compact form, so spacing that was
 * already in the source stays.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using ObdaRo;

public class Translate
{
  /// <summary>
  /// Delegates to the four-argument overload with "auto" as the source language, yielding its
  /// coroutine so the caller waits for it to finish.
  /// </summary>
  public static IEnumerator Process(string targetLang, string sourceText, Action<string> result)
  {
    yield return Process("auto", targetLang, sourceText, result);
  }
  public static IEnumerator Process(string sourceLang, string targetLang, string sourceText, Action<string> result)
  {
    // Only the text is URL-escaped; the language codes are inserted as given.
    string url = "https://translate.googleapis.com/translate_a/single?client=gtx&sl=" 
      + sourceLang + "&tl=" + targetLang + "&dt=t&q=" + UnityWebRequest.EscapeURL(sourceText);

    yield return ObdaRo.JSON.wwwGetRequestJSONResponse<JsonData>(url,
      ret =>
      {
        // The first element of the response holds one entry per translated segment, with the
        // translated text first in each; two input sentences come back as two entries, joined
        // without a separator.
        int count = ret[0].Count;
        string destText = "";
        for (int i = 0; i < count; i++)
        {
          destText += (string)ret[0][i][0];
        }

        // result is only called from this success callback; failed requests go to
        // ObdaRo.JSON.DefaultErrorHandler instead.
        result(CheckFormating(sourceText, destText));
      },
      ObdaRo.JSON.DefaultErrorHandler);
  }

  public static IEnumerator TranslateTextRoutine(string sourceLanguage, string targetLanguage, string sourceText, Action<bool, string> callback)
  {
    string APIKey = string.Empty;
    if (APIKey == string.Empty)
    {
      Debug.LogError("Um den API key nicht im Programm zu haben, ist er auskommentiert. Wenn er gebraucht wird: Kommentar entfernen!");
      yield break;
    }

    List<IMultipartFormSection> formData = new List<IMultipartFormSection>
        {
            new MultipartFormDataSection("Content-Type", "application/json; charset=utf-8"),
            new MultipartFormDataSection("source", sourceLanguage),
            new MultipartFormDataSection("target", targetLanguage),
            new MultipartFormDataSection("format", "text"),
            new MultipartFormDataSection("q", sourceText)
        };

    string uri = "https://translation.googleapis.com/language/translate/v2?key=" + APIKey;
    UnityWebRequest webRequest = UnityWebRequest.Post(uri, formData);
    yield return webRequest.SendWebRequest();

    // On a network or HTTP error the callback gets false and an empty string.
    if (webRequest.isHttpError || webRequest.isNetworkError)
    {
      Debug.LogError(webRequest.error);
      callback(false, string.Empty);
      yield break;
    }

    JsonData jsonData = null;
    string destText = "";
    // A body that fails to parse or lacks data.translations lands in the catch, which reports
    // false with an empty string.
    try
    {
      jsonData = JsonMapper.ToObject(webRequest.downloadHandler.text);
      int count = jsonData["data"]["translations"].Count;
      for (int i = 0; i < count; i++)
      {
        destText += (string)jsonData["data"]["translations"][i]["translatedText"];
      }
      
      callback(true, CheckFormating(sourceText, destText));
    }
    catch (Exception ex)
    {
      Debug.LogError("error: DeJSON(" + uri + ") failed: " + ex.Message);
      callback(false, string.Empty);
    }
  }

  static string CheckFormating(string sourceText, string destText)
  {
    // These two closing-tag repairs run whatever the source holds.
    destText = destText.Replace("</ b>", "</b>");
    destText = destText.Replace("</ size>", "</size>");

    destText = TextSubstituteWhenContains(sourceText, destText, "<b> <size", "<b><size");
    destText = TextSubstituteWhenContains(sourceText, destText, "size> </b>", "size></b>");
    destText = TextSubstituteWhenContains(sourceText, destText, "color> </b>", "color></b>");
    destText = TextSubstituteWhenContains(sourceText, destText, "<size = ", "<size=");
    destText = TextSubstituteWhenContains(sourceText, destText, "<color = ", "<color=");

    destText = TextSubstituteWhenContains(sourceText, destText, "} {", "}{");
    // Example: a dest holding "{0: 0}" with a source holding "{1:0}" becomes "{0:0}", the captured
    // digit going back in through $1.
    destText = TextSubstituteWhenContains(sourceText, destText, "{(\\d): 0}", "{(\\d):0}", "{$1:0}");
    destText = TextSubstituteWhenContains(sourceText, destText, "{(\\d): d}", "{(\\d):d}", "{$1:d}");

    // Trims spaces just inside a bold span, e.g. "<b> Wort </b>" becomes "<b>Wort</b>", but only
    // when the source has a bold span; the captured text cannot contain '<'.
    destText = TextSubstituteWhenContains(sourceText, destText, "b> ([^<]+) </b", "b>(.+)</b", "b>$1</b");

    destText = TextSubstituteWhenContains(sourceText, destText, " Genealogie", "\\{2\\}", "{2}");

    return destText;
  }

  public static string RepairRichTextafterRTL(string sourceText, string destText)
  {
    return destText;
  }

  /// <summary>
  /// from and to are regular expressions: from must match dest and to must match source before from
  /// is replaced in dest by regexTo, which defaults to to when a literal replacement is enough.
  /// </summary>
  static string TextSubstituteWhenContains(string source, string dest, string from, string to, string regexTo = null)
  {
    if (regexTo == null)
      regexTo = to;
    if (TextContains(dest, from) && TextContains(source, to))
    {
      return TextSubstitue(dest, from, regexTo);
    }
    return dest;
  }

  static bool TextContains(string text, string subText)
  {
    // subText is a regex pattern, not a literal, which is why the {2} check escapes its braces.
    return Regex.Match(text, subText).Success;

  }
  static string TextSubstitue(string text, string from, string to)
  {
    // When the pattern equals the replacement, the text is returned without running the regex.
    if (from == to)
      return text;
    return Regex.Replace(text, from, to);

  }
}
