// Stand-in for UnityEngine.Input, KeyCode and Time: input the host sets for one frame, time since the host's Reset.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> pendingAxes = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static bool pendingClick;
        private static bool click;

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKeyDown(KeyCode key)
        {
            return keys.Contains(key);
        }

        /// <summary>
        /// Reads the same set as GetKeyDown, which EndFrame empties, so a key counts only on the
        /// frame it was pressed; in Unity, GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key)
        {
            return keys.Contains(key);
        }

        public static bool GetMouseButtonDown(int button)
        {
            // Only button 0 can report a click in this stub, while Unity also reports buttons 1
            // and 2.
            return click && button == 0;
        }

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float value) ? value : 0f;
        }

        internal static void Press(KeyCode key)
        {
            pendingKeys.Add(key);
        }

        internal static void Click(Vector3 position)
        {
            mousePosition = position;
            pendingClick = true;
        }

        internal static void Move(float dx, float dy)
        {
            mousePosition = new Vector3(mousePosition.x + dx, mousePosition.y + dy, 0f);
            pendingAxes["Mouse X"] = dx;
            pendingAxes["Mouse Y"] = dy;
        }

        internal static void Scroll(float delta)
        {
            pendingAxes["Mouse ScrollWheel"] = delta;
        }

        internal static void BeginFrame()
        {
            keys.UnionWith(pendingKeys);
            pendingKeys.Clear();
            foreach (KeyValuePair<string, float> axis in pendingAxes)
            {
                axes[axis.Key] = axis.Value;
            }
            pendingAxes.Clear();
            click = pendingClick;
            pendingClick = false;
        }

        internal static void EndFrame()
        {
            keys.Clear();
            axes.Clear();
            click = false;
        }

        internal static void Clear()
        {
            EndFrame();
            pendingKeys.Clear();
            pendingAxes.Clear();
            pendingClick = false;
            mousePosition = new Vector3();
        }
    }

    public enum KeyCode
    {
        None,
        Backspace,
        Tab,
        Return,
        Escape,
        Space,
        Delete,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float realtimeSinceStartup
        {
            get { return (float)UnityHost.clock.Elapsed.TotalSeconds; }
        }
    }
}
