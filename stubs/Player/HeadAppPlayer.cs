// The Unity player's part: typed input (clicks, typing, keys, drags, waits) and text output of what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class HeadAppPlayer
{
    public const string FIRST_SCENE = "LoginScene";
    readonly StringBuilder output = new StringBuilder();

    public HeadAppPlayer()
    {
        SceneTable.Register();
        PlayerHost.OnEmptySceneLoaded = name => output.AppendLine("scene " + name + " has no content in this source");
        SceneManager.sceneLoaded -= WireScene; // one wiring per load, however many players a process starts
        SceneManager.sceneLoaded += WireScene;
    }

    static void WireScene(Scene scene, LoadSceneMode mode)
    {
        foreach (var root in PlayerHost.RootObjects().ToList())
            if (root != null)
                foreach (var script in root.GetComponents<MonoBehaviour>())
                    if (script.GetType().Name == SceneTable.MainScript(scene.name)) SceneWiring.Wire(script);
    }

    public string Start()
    {
        // the button prefab that message panels and dialogs build their buttons from holds its icon and label texts
        APHAStartupSceneContent.HeadAppButtonParts(Resources.Load(APHAStartupSceneContent.BUTTON_PREFAB) as GameObject);
        // the message panel's checkbox prefab holds its background image beside the toggle and its text
        (Resources.Load("Prefabs/Main/Checkbox Panel") as GameObject).transform.Find("Background").GetComponent<Image>();
        SceneManager.LoadScene(FIRST_SCENE);
        PlayerHost.Run(1f);
        return TakeOutput();
    }

    string TakeOutput()
    {
        string s = output.ToString();
        output.Clear();
        return s;
    }

    // runs one command line; returns what it printed; false in quit when the command was `quit`
    public string Execute(string line, out bool quit)
    {
        quit = false;
        line = line.Trim();
        if (line.Length == 0) return "";
        int sp = line.IndexOf(' ');
        string cmd = sp < 0 ? line : line.Substring(0, sp);
        string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
        try
        {
            switch (cmd)
            {
                case "show": Show(); return TakeOutput();
                case "quit": quit = true; return "";
                case "wait": PlayerHost.Run(float.Parse(rest, CultureInfo.InvariantCulture)); return TakeOutput();
                case "file": Crosstales.FB.FileBrowser.PlayerGivenPath = rest; return "";
                case "scene": OpenScene(rest); break;
                case "key": PlayerHost.SetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), rest, true)); break;
                case "click":
                    {
                        bool right = rest.EndsWith(" right");
                        if (right) rest = rest.Substring(0, rest.Length - 6).TrimEnd();
                        Click(Find(rest), right);
                        break;
                    }
                case "hover": Pointer(Find(rest), ExecuteEvents.pointerEnterHandler); break;
                case "leave": Pointer(Find(rest), ExecuteEvents.pointerExitHandler); break;
                case "type": Type(rest); break;
                case "select": Select(rest); break;
                case "drag": Drag(rest); break;
                default: return "unknown command: " + cmd + "\n";
            }
        }
        catch (PlayerException e) { output.AppendLine(e.Message); return TakeOutput(); }
        PlayerHost.Run(1f);
        return TakeOutput();
    }

    // looks a component up without adding it (GetComponent adds a missing one on synthesized objects)
    static T Get<T>(GameObject go) where T : class { var cs = go.GetComponents<T>(); return cs.Length > 0 ? cs[0] : null; }

    class PlayerException : Exception { public PlayerException(string m) : base(m) { } }

    // ---- finding objects by path ----
    static IEnumerable<GameObject> All(GameObject go)
    {
        yield return go;
        foreach (Transform c in go.transform)
            foreach (var d in All(c.gameObject)) yield return d;
    }

    static IEnumerable<GameObject> AllActive()
    {
        return PlayerHost.RootObjects().Where(r => r != null && r.activeInHierarchy).SelectMany(All).Where(g => g.activeInHierarchy);
    }

    public static string PathOf(GameObject go)
    {
        var names = new List<string>();
        for (Transform t = go.transform; t != null; t = t.parent) names.Insert(0, t.name);
        return string.Join("/", names);
    }

    static List<GameObject> Named(string path)
    {
        var active = AllActive().ToList();
        var exact = active.Where(g => PathOf(g) == path || PathOf(g).EndsWith("/" + path)).ToList();
        if (exact.Count == 0) exact = active.Where(g => g.name == path).ToList();
        return exact;
    }

    GameObject Find(string path)
    {
        // PATH#N: the N-th of the objects that PATH names, in the order show lists them
        int hash = path.LastIndexOf('#');
        if (hash > 0 && int.TryParse(path.Substring(hash + 1), out int n))
        {
            var all = Named(path.Substring(0, hash));
            if (n >= 1 && n <= all.Count) return all[n - 1];
            throw new PlayerException("no active object " + path);
        }
        var exact = Named(path);
        if (exact.Count == 1) return exact[0];
        if (exact.Count == 0) throw new PlayerException("no active object " + path);
        // a path shared by several objects: prefer the one that handles input
        var handling = exact.Where(g => Get<Selectable>(g) != null).ToList();
        if (handling.Count == 1) return handling[0];
        throw new PlayerException(path + " is not unique: " + string.Join(", ", exact.Select(PathOf)) + " (name one as " + path + "#N)");
    }

    // ---- input ----
    static PointerEventData Data(GameObject target, bool right = false)
    {
        var d = new PointerEventData(EventSystem.current);
        d.button = right ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left;
        d.pointerEnter = target;
        d.pointerPress = target;
        d.clickCount = 1;
        d.position = d.pressPosition = Over(target);
        return d;
    }

    // the point over an object: the centre of its rect (screen and world points coincide here)
    static Vector3 Over(GameObject go)
    {
        var rt = Get<RectTransform>(go);
        if (rt == null) return go.transform.position;
        var r = rt.rect;
        return rt.TransformPoint(new Vector3(r.x + r.width / 2, r.y + r.height / 2, 0));
    }

    static void Pointer<T>(GameObject go, ExecuteEvents.EventFunction<T> f) where T : IEventSystemHandler
    {
        ExecuteEvents.ExecuteHierarchy(go, Data(go), f);
    }

    static void Click(GameObject go, bool right)
    {
        var d = Data(go, right);
        // Input.mousePosition is assigned here and again in the drag, unlike Unity, where it is
        // read-only. Setting it to the target's centre before the pointer events lets scripts that
        // read the mouse position find the pointer over the object being clicked.
        Input.mousePosition = d.position;
        ExecuteEvents.ExecuteHierarchy(go, d, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.ExecuteHierarchy(go, d, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.ExecuteHierarchy(go, d, ExecuteEvents.pointerClickHandler);
    }

    // scene NAME [MODULE]: a try or test begins behind the module menu's licence check, with the module the menu would set
    static void OpenScene(string rest)
    {
        var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        GlobalConst.HA_TrainModule module = default;
        if (parts.Length > 1 && !Enum.TryParse(parts[1], true, out module)) throw new PlayerException("unknown module " + parts[1]);
        if (parts.Length > 1 && UserDataSaver.instance != null)
            UserDataSaver.instance.currentTrainModule = module;
        if (SceneFader.instance != null) SceneFader.instance.LoadScene(parts[0]);
        else SceneManager.LoadScene(parts[0]);
    }

    void Type(string rest)
    {
        string path = rest, text = "";
        // PATH is the longest prefix naming an input field
        int sp = rest.IndexOf(' ');
        while (sp > 0)
        {
            try { var g = Find(rest.Substring(0, sp)); if (IsInput(g)) { path = rest.Substring(0, sp); text = rest.Substring(sp + 1); } } catch (PlayerException) { }
            sp = rest.IndexOf(' ', sp + 1);
        }
        var go = Find(path);
        var tmp = Get<TMP_InputField>(go);
        var inp = Get<InputField>(go);
        if (tmp != null) { tmp.text = text; tmp.onEndEdit.Invoke(text); }
        else if (inp != null) { inp.text = text; inp.onEndEdit.Invoke(text); }
        else throw new PlayerException(path + " is no input field");
    }

    static bool IsInput(GameObject g) { return Get<TMP_InputField>(g) != null || Get<InputField>(g) != null; }

    void Select(string rest)
    {
        int sp = rest.LastIndexOf(' ');
        if (sp < 0) throw new PlayerException("select PATH N");
        var go = Find(rest.Substring(0, sp));
        float n = float.Parse(rest.Substring(sp + 1), CultureInfo.InvariantCulture);
        var tmp = Get<TMP_Dropdown>(go);
        var dd = Get<Dropdown>(go);
        var slider = Get<Slider>(go);
        if (tmp != null) tmp.value = (int)n;
        else if (dd != null) dd.value = (int)n;
        else if (slider != null) slider.value = n;
        else throw new PlayerException(rest + " is no dropdown or slider");
    }

    void Drag(string rest)
    {
        // drag PATH TO: split where both halves name objects
        var parts = rest.Split(' ');
        for (int i = 1; i < parts.Length; i++)
        {
            GameObject from, to;
            try { from = Find(string.Join(" ", parts.Take(i))); to = Find(string.Join(" ", parts.Skip(i))); }
            catch (PlayerException) { continue; }
            // the pointer is over FROM when the drag begins, over TO during the drag and the drop
            var d = Data(from);
            d.pointerDrag = from;
            Input.mousePosition = d.position;
            ExecuteEvents.ExecuteHierarchy(from, d, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(from, d, ExecuteEvents.initializePotentialDrag);
            ExecuteEvents.ExecuteHierarchy(from, d, ExecuteEvents.beginDragHandler);
            // the drop lands a touch past TO's centre, as a hand that moves FROM onto TO does
            Vector3 at = Over(to), drop = at + (at - (Vector3)d.position).normalized;
            d.position = Input.mousePosition = drop;
            d.pointerEnter = to;
            d.pointerCurrentRaycast = new RaycastResult { gameObject = to };
            ExecuteEvents.ExecuteHierarchy(from, d, ExecuteEvents.dragHandler);
            ExecuteEvents.ExecuteHierarchy(to, d, ExecuteEvents.dropHandler);
            ExecuteEvents.ExecuteHierarchy(from, d, ExecuteEvents.endDragHandler);
            ExecuteEvents.ExecuteHierarchy(from, d, ExecuteEvents.pointerUpHandler);
            // scripts that poll the mouse (Input.GetMouseButtonDown/Up, EventSystem.RaycastAll): press over FROM, release over TO
            PlayerHost.PointerTarget = from;
            Input.mousePosition = Over(from);
            PlayerHost.SetKeyDown(KeyCode.Mouse0);
            PlayerHost.Frame();
            PlayerHost.PointerTarget = to;
            Input.mousePosition = drop;
            PlayerHost.Frame();
            PlayerHost.PointerTarget = null;
            return;
        }
        throw new PlayerException("drag PATH TO: no such objects in " + rest);
    }

    // ---- output ----
    void Show()
    {
        output.AppendLine("scene " + SceneManager.GetActiveScene().name);
        foreach (var root in PlayerHost.RootObjects().ToList())
            if (root != null && root.activeInHierarchy) ShowTree(root);
    }

    static string Label(GameObject go)
    {
        var texts = go.GetComponentsInChildren<TMP_Text>().Select(t => t.text)
            .Concat(go.GetComponentsInChildren<Text>().Select(t => t.text)).Where(t => !string.IsNullOrEmpty(t));
        return string.Join(" | ", texts);
    }

    static string Q(string s) { return "\"" + (s ?? "").Replace("\n", "\\n") + "\""; }

    // inside a button only the nested controls are listed: its texts and pictures are on the button's line
    void ShowTree(GameObject go, bool insideButton = false)
    {
        if (!go.activeInHierarchy) return;
        string path = PathOf(go);
        var sel = Get<Selectable>(go);
        string off = sel != null && !sel.IsInteractable() ? " (disabled)" : "";
        var tmpIn = Get<TMP_InputField>(go); var inp = Get<InputField>(go);
        var tmpDd = Get<TMP_Dropdown>(go); var dd = Get<Dropdown>(go);
        var toggle = Get<Toggle>(go); var button = Get<Button>(go); var slider = Get<Slider>(go);
        if (tmpIn != null || inp != null)
        {
            output.AppendLine(path + " [input" + off + "] " + Q(tmpIn != null ? tmpIn.text : inp.text));
            return;
        }
        if (tmpDd != null || dd != null)
        {
            var opts = tmpDd != null ? tmpDd.options.Select(o => o.text).ToList() : dd.options.Select(o => o.text).ToList();
            int v = tmpDd != null ? tmpDd.value : dd.value;
            output.AppendLine(path + " [dropdown" + off + "] " + v + " " + Q(v >= 0 && v < opts.Count ? opts[v] : "") + " of " + string.Join("|", opts));
            return;
        }
        if (toggle != null) { output.AppendLine(path + " [toggle " + (toggle.isOn ? "on" : "off") + off + "] " + Q(Label(go))); return; }
        if (button != null)
        {
            var pictures = go.GetComponentsInChildren<Image>().Where(i => i.enabled && i.sprite != null && !string.IsNullOrEmpty(i.sprite.name)).Select(i => " [image " + i.sprite.name + "]");
            output.AppendLine(path + " [button" + off + "] " + Q(Label(go)) + string.Concat(pictures));
            foreach (Transform c in go.transform) ShowTree(c.gameObject, true);
            return;
        }
        if (insideButton)
        {
            foreach (Transform c in go.transform) ShowTree(c.gameObject, true);
            return;
        }
        if (slider != null) output.AppendLine(path + " [slider" + off + "] " + slider.value.ToString(CultureInfo.InvariantCulture));
        foreach (var t in go.GetComponents<TMP_Text>()) if (t.enabled && !string.IsNullOrEmpty(t.text)) output.AppendLine(path + " " + Q(t.text));
        foreach (var t in go.GetComponents<Text>()) if (t.enabled && !string.IsNullOrEmpty(t.text)) output.AppendLine(path + " " + Q(t.text));
        ShowImage(go, path);
        foreach (Transform c in go.transform) ShowTree(c.gameObject);
    }

    void ShowImage(GameObject go, string path)
    {
        var img = Get<Image>(go);
        if (img != null && img.enabled && img.sprite != null && !string.IsNullOrEmpty(img.sprite.name))
            output.AppendLine(path + " [image " + img.sprite.name + "]");
    }
}
