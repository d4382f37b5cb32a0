// The Unity player's host side: scene table, frame loop and input for the Player and the tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class PlayerHost
    {
        public static Action<string> OnEmptySceneLoaded;

        public static void RegisterScene(string sceneName, params Type[] rootScripts) => SceneManager.Register(sceneName, rootScripts);
        public static void Frame() => Engine.Frame();
        public static void SetKeyDown(KeyCode key) => Input.Press(key);
        public static IEnumerable<GameObject> RootObjects() => Engine.Roots().ToList();
        public static void ResetAll() => Engine.ResetAll();
        public static bool IsSynthesized(GameObject go) => !(go is null) && go.m_Synthesized;

        public static void Run(float simulatedSeconds)
        {
            var target = Time.unscaledTime + simulatedSeconds - 1e-4f;
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < 60)
            {
                var waits = Engine.PendingWaits().ToList();
                if (waits.Count == 0 && Time.unscaledTime >= target) break;
                if (waits.Count > 0)
                {
                    // let the request progress in real time instead of racing simulated time ahead
                    var w = Stopwatch.StartNew();
                    while (w.ElapsedMilliseconds < 20 && Engine.PendingWaits().Count() == waits.Count) System.Threading.Thread.Sleep(1);
                }
                Engine.Frame();
            }
        }
    }
}
