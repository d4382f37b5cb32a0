/*
 * Extension helpers. They shuffle a list while keeping parallel lists aligned, check indices, edit
 * strings and find a named child object. They fade CanvasGroups over time, give a RectTransform's
 * world-space corners and set its anchors, pivot and size. They also spell out integers in German
 * or English words.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace HAExtensionMethods
{
    public static class HAExtensions
    {
        // Shuffles the list; the other lists (same length or longer) get the same permutation.
        public static void MultiListShuffle<T>(this List<T> list) => ShuffleAll<T, T, T>(list, null, null);
        /// <summary>
        /// Passes null as the third list, so only two lists are shuffled.
        /// </summary>
        public static void MultiListShuffle<T, U>(this List<T> list, List<U> other) => ShuffleAll<T, U, U>(list, other, null);
        public static void MultiListShuffle<T, U, V>(this List<T> list, List<U> other1, List<V> other2) => ShuffleAll(list, other1, other2);

        /// <summary>
        /// Fisher–Yates from the end; Random.Range with int bounds excludes the upper bound, so j
        /// runs 0..i. Swaps only touch indices below list.Count, so items of a longer parallel list
        /// beyond that stay in place.
        /// </summary>
        static void ShuffleAll<T, U, V>(List<T> list, List<U> other1, List<V> other2)
        {
            // A null main list leaves every list untouched.
            if (list == null) return;
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                Swap(list, i, j);
                if (other1 != null && other1.Count > i) Swap(other1, i, j);
                if (other2 != null && other2.Count > i) Swap(other2, i, j);
            }
        }

        static void Swap<T>(List<T> l, int i, int j)
        {
            T t = l[i];
            l[i] = l[j];
            l[j] = t;
        }

        /// <summary>
        /// Hands the work to TextParser.TrimAndEraseEmpty.
        /// </summary>
        public static List<string> TrimAndEraseEmpty(this List<string> list) => TextParser.TrimAndEraseEmpty(list);

        /// <summary>
        /// A null array or list counts as out of bounds instead of throwing.
        /// </summary>
        public static bool IsInBounds<T>(this T[] array, int index) => array != null && index >= 0 && index < array.Length;
        public static bool IsInBounds<T>(this List<T> list, int index) => list != null && index >= 0 && index < list.Count;

        // string.Split(char, StringSplitOptions) of newer .NET profiles.
        public static string[] Split(this string s, char separator, StringSplitOptions options) => s.Split(new[] { separator }, options);

        /// <summary>
        /// ("cat", 0, 'b') gives "bat"; a null string or an index outside it returns the input
        /// unchanged.
        /// </summary>
        public static string ReplaceAt(this string s, int index, char c)
        {
            if (s == null || index < 0 || index >= s.Length) return s;
            var sb = new StringBuilder(s);
            sb[index] = c;
            return sb.ToString();
        }

        // The first object named `name` below `go` (depth first; inactive ones too if asked).
        public static GameObject FindAnObject(this GameObject go, string name, bool warnIfMissing = true, bool includeInactive = true)
        {
            if (go == null) return null;
            // GetComponentsInChildren includes go itself, so go is skipped and only descendants
            // match.
            foreach (Transform t in go.GetComponentsInChildren<Transform>(includeInactive))
                if (t.gameObject != go && t.name == name) return t.gameObject;
            if (warnIfMissing) Debug.LogWarning($"FindAnObject: no '{name}' below '{go.name}'");
            return null;
        }

        // ---------- CanvasGroup fading ----------

        public static void CrossFadeAlpha(this CanvasGroup cg, float alpha, float duration, bool ignoreTimeScale, MonoBehaviour runner = null, float startAlpha = -1f)
        {
            if (cg == null) return;
            // Falls back to the nearest MonoBehaviour on this object or a parent to run the
            // coroutine.
            if (runner == null) runner = cg.GetComponentInParent<MonoBehaviour>();
            // Coroutines cannot start on an inactive runner, so a missing or inactive runner and a
            // zero duration all set the alpha at once.
            if (duration <= 0f || runner == null || !runner.isActiveAndEnabled)
            {
                cg.alpha = alpha;
                return;
            }
            runner.StartCoroutine(FadeRoutine(cg, alpha, duration, ignoreTimeScale, startAlpha));
        }

        // Fades a whole selectable (its object's CanvasGroup).
        public static void CrossFadeAlpha(this UnityEngine.UI.Selectable s, float alpha, float duration, bool ignoreTimeScale, MonoBehaviour runner = null, float startAlpha = -1f)
        {
            if (s == null) return;
            // Adds a CanvasGroup when there is none, and the selectable itself becomes the runner
            // when none is given.
            CanvasGroup cg = s.GetComponent<CanvasGroup>();
            if (cg == null) cg = s.gameObject.AddComponent<CanvasGroup>();
            cg.CrossFadeAlpha(alpha, duration, ignoreTimeScale, runner != null ? runner : s, startAlpha);
        }

        /// <summary>
        /// Returns the fade for the caller to yield on; it always runs on unscaled time and starts
        /// from the current alpha.
        /// </summary>
        public static IEnumerator CRCrossFadeAlpha(this CanvasGroup cg, float alpha, float duration)
        {
            return FadeRoutine(cg, alpha, duration, true, -1f);
        }

        static IEnumerator FadeRoutine(CanvasGroup cg, float alpha, float duration, bool ignoreTimeScale, float startAlpha)
        {
            if (cg == null) yield break;
            // A negative startAlpha means starting from the group's current alpha.
            float from = startAlpha >= 0f ? startAlpha : cg.alpha;
            float t = 0f;
            while (t < duration && cg != null)
            {
                // Fading from 0 to 1 over 2 seconds sets about 0.5 after 1 second; the first frame
                // sets exactly `from`.
                cg.alpha = Mathf.Lerp(from, alpha, t / duration);
                yield return null;
                t += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
            }
            // The loop ends before t reaches duration, so the target is set exactly here, unless
            // the group was destroyed.
            if (cg != null) cg.alpha = alpha;
        }

        // ---------- RectTransform (world coordinates) ----------

        public static Vector2 GlobalSize(this RectTransform rt)
        {
            // The rect size in local units multiplied by the accumulated scale.
            Vector3 s = rt.lossyScale;
            return new Vector2(rt.rect.width * s.x, rt.rect.height * s.y);
        }

        public static Vector2 GlobalPivotPos(this RectTransform rt) => rt.position;

        public static Vector2 GlobalTopLeft(this RectTransform rt)
        {
            Vector2 size = rt.GlobalSize();
            // With pivot (0.5, 0.5), size (100, 50) and position (0, 0), the top-left is (-50,
            // 25).
            return (Vector2)rt.position + new Vector2(-rt.pivot.x * size.x, (1f - rt.pivot.y) * size.y);
        }

        public static Vector2 GlobalBottomRight(this RectTransform rt)
        {
            Vector2 size = rt.GlobalSize();
            // With the same rect, the bottom-right is (50, -25).
            return (Vector2)rt.position + new Vector2((1f - rt.pivot.x) * size.x, -rt.pivot.y * size.y);
        }

        // The mouse position in the canvas' own units.
        public static Vector2 LocalMousePos(this Canvas canvas)
        {
            // Screen pixels divided by the scale factor; at factor 2 the mouse at (400, 300) gives
            // (200, 150). A null canvas or a factor of 0 uses 1.
            float f = canvas != null && canvas.scaleFactor > 0f ? canvas.scaleFactor : 1f;
            return (Vector2)Input.mousePosition / f;
        }

        public static Vector2 GlobalCenterCenter(this RectTransform rt)
        {
            Vector2 size = rt.GlobalSize();
            // Offsets from the pivot to the middle, so a pivot of (0, 0) with size (100, 50) gives
            // position + (50, 25).
            return (Vector2)rt.position + new Vector2((0.5f - rt.pivot.x) * size.x, (0.5f - rt.pivot.y) * size.y);
        }

        public static Vector2 AnchorVector(TextAnchor anchor)
        {
            // TextAnchor counts from UpperLeft = 0 to LowerRight = 8 row by row; MiddleRight = 5
            // gives (1, 0.5) and UpperLeft gives (0, 1).
            int i = (int)anchor;
            return new Vector2((i % 3) * 0.5f, 1f - (i / 3) * 0.5f);
        }

        public static void SetAnchorAndPivot(this RectTransform rt, TextAnchor anchor)
        {
            Vector2 v = AnchorVector(anchor);
            rt.anchorMin = v;
            rt.anchorMax = v;
            rt.pivot = v;
        }

        // Moves the pivot without moving the rect.
        public static void SetPivotValues(this RectTransform rt, TextAnchor anchor)
        {
            Vector2 newPivot = AnchorVector(anchor);
            Vector2 delta = newPivot - rt.pivot;
            Vector2 size = rt.rect.size;
            rt.pivot = newPivot;
            // Shifts the position by the pivot change times the size, so the rect stays put. For
            // size 100x50 and pivot (0, 0) to (0.5, 0.5), the shift is (50, 25).
            rt.anchoredPosition += new Vector2(delta.x * size.x, delta.y * size.y);
        }

        public static void FitParent(this RectTransform rt)
        {
            // Stretch anchors with zero offsets make the rect fill its parent exactly.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        public static void FitToParent(this RectTransform rt) => rt.FitParent();

        public static void CenterAndSetSize(this RectTransform rt, Vector2 size, Vector2 offset = default)
        {
            // With anchors at one point, sizeDelta equals the actual size and anchoredPosition is
            // the offset from the parent's center.
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = offset;
        }

        // ---------- numbers ----------

        static readonly string[] DE_ONES = { "null", "eins", "zwei", "drei", "vier", "fünf", "sechs", "sieben", "acht", "neun", "zehn", "elf", "zwölf", "dreizehn", "vierzehn", "fünfzehn", "sechzehn", "siebzehn", "achtzehn", "neunzehn" };
        static readonly string[] DE_TENS = { "", "", "zwanzig", "dreißig", "vierzig", "fünfzig", "sechzig", "siebzig", "achtzig", "neunzig" };
        static readonly string[] EN_ONES = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten", "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen" };
        static readonly string[] EN_TENS = { "", "", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety" };

        // The number in words (German or English; other languages get the digits).
        public static string NumberToWords(this int number, string lang, bool capitalize)
        {
            string s;
            // A "de" prefix gives German, and a null or empty language or an "en" prefix gives
            // English; any other language gets the digits.
            if (!string.IsNullOrEmpty(lang) && lang.StartsWith("de")) s = GermanWords(number);
            else if (string.IsNullOrEmpty(lang) || lang.StartsWith("en")) s = EnglishWords(number);
            else s = number.ToString();
            return capitalize && s.Length > 0 ? char.ToUpper(s[0]) + s.Substring(1) : s;
        }

        static string GermanWords(int n)
        {
            if (n < 0) return "minus " + GermanWords(-n);
            if (n < 20) return DE_ONES[n];
            // German puts the ones before the tens with "und": 21 gives "einundzwanzig", 30 gives
            // "dreißig".
            if (n < 100) return (n % 10 == 0 ? "" : (n % 10 == 1 ? "ein" : DE_ONES[n % 10]) + "und") + DE_TENS[n / 10];
            // 101 gives "einhundert" + "eins" = "einhunderteins".
            if (n < 1000) return (n / 100 == 1 ? "ein" : DE_ONES[n / 100]) + "hundert" + (n % 100 == 0 ? "" : GermanWords(n % 100));
            // 2500 gives "zweitausend" + "fünfhundert"; from one million on, the digits are
            // returned.
            if (n < 1000000) return (n / 1000 == 1 ? "ein" : GermanWords(n / 1000)) + "tausend" + (n % 1000 == 0 ? "" : GermanWords(n % 1000));
            return n.ToString();
        }

        static string EnglishWords(int n)
        {
            if (n < 0) return "minus " + EnglishWords(-n);
            if (n < 20) return EN_ONES[n];
            // 42 gives "forty-two", 40 gives "forty".
            if (n < 100) return EN_TENS[n / 10] + (n % 10 == 0 ? "" : "-" + EN_ONES[n % 10]);
            // 105 gives "one hundred and five".
            if (n < 1000) return EN_ONES[n / 100] + " hundred" + (n % 100 == 0 ? "" : " and " + EnglishWords(n % 100));
            // "and" is inserted only when the remainder is below 100: 1005 gives "one thousand and
            // five", 1250 gives "one thousand two hundred and fifty".
            if (n < 1000000) return EnglishWords(n / 1000) + " thousand" + (n % 1000 == 0 ? "" : (n % 1000 < 100 ? " and " : " ") + EnglishWords(n % 1000));
            return n.ToString();
        }
    }
}
