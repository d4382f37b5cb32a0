// Stand-in for UnityEngine.Input: keys come from PlayerHost.SetKeyDown, one frame each.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
    }

    public static partial class Input
    {
        static readonly HashSet<KeyCode> s_Next = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Held = new HashSet<KeyCode>();

        static string s_Text = "";
        internal static void Press(KeyCode k) { s_Next.Add(k); }
        internal static void BeginFrame()
        {
            var sb = new System.Text.StringBuilder();
            bool shift = s_Next.Contains(KeyCode.LeftShift) || s_Next.Contains(KeyCode.RightShift);
            foreach (var k in s_Next)
            {
                if (k >= KeyCode.A && k <= KeyCode.Z) sb.Append(shift ? char.ToUpperInvariant((char)k) : (char)k);
                else if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) sb.Append((char)('0' + (k - KeyCode.Alpha0)));
                else if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) sb.Append((char)('0' + (k - KeyCode.Keypad0)));
                else if (k == KeyCode.Space) sb.Append(' ');
                else if (k == KeyCode.Backspace) sb.Append('\b');
                else if (k == KeyCode.Return || k == KeyCode.KeypadEnter) sb.Append('\n');
            }
            s_Text = sb.ToString();
            s_Down.Clear(); foreach (var k in s_Next) s_Down.Add(k); s_Next.Clear();
            s_Up.Clear(); foreach (var k in s_Held) if (!s_Down.Contains(k)) s_Up.Add(k);
            // Held keys are just this frame's presses, so GetKey is true only on the press frame
            // and GetKeyUp on the next, unlike Unity, where GetKey stays true while a key is held
            // down.
            s_Held = new HashSet<KeyCode>(s_Down);
        }
        internal static void EndFrame() { }
        internal static void Reset() { s_Text = ""; s_Next.Clear(); s_Down.Clear(); s_Up.Clear(); s_Held.Clear(); mousePosition = Vector3.zero; }

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);
        static KeyCode Parse(string name)
        {
            if (string.IsNullOrEmpty(name)) return KeyCode.None;
            switch (name.ToLowerInvariant())
            {
                case "return": case "enter": return KeyCode.Return;
                case "escape": return KeyCode.Escape;
                case "space": return KeyCode.Space;
                case "tab": return KeyCode.Tab;
                case "backspace": return KeyCode.Backspace;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "left shift": return KeyCode.LeftShift;
                case "right shift": return KeyCode.RightShift;
                case "left ctrl": return KeyCode.LeftControl;
                case "right ctrl": return KeyCode.RightControl;
                case "left alt": return KeyCode.LeftAlt;
                case "right alt": return KeyCode.RightAlt;
                case "delete": return KeyCode.Delete;
            }
            if (name.Length == 1 && char.IsLetter(name[0])) return (KeyCode)char.ToLowerInvariant(name[0]);
            if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
            // An unknown name gives KeyCode.None and so false, where Unity throws an
            // ArgumentException.
            return System.Enum.TryParse<KeyCode>(name, true, out var k) ? k : KeyCode.None;
        }
        public static bool GetKeyDown(string name) => GetKeyDown(Parse(name));
        public static bool GetKey(string name) => GetKey(Parse(name));
        public static bool GetKeyUp(string name) => GetKeyUp(Parse(name));
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
        public static bool GetButtonUp(string name) => name == "Submit" ? GetKeyUp(KeyCode.Return) : name == "Cancel" ? GetKeyUp(KeyCode.Escape) : false;
        public static bool anyKeyDown => s_Down.Count > 0;
        public static Vector3 mousePosition { get; set; }
        /// <summary>
        /// Fixed at zero, while Unity reports the touches of the current frame.
        /// </summary>
        public static int touchCount => 0;
        public static bool touchSupported => false;
        public static Touch GetTouch(int index) => throw new System.ArgumentException("Index out of bounds.");
        public static string inputString => s_Text;
    }
}
