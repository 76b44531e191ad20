// Stand-in for the ControlFreak2 asset-store library: CF2Input reads the on-screen touch rig's axes
// and buttons, which the host feeds through Host.SetTouchAxis and Host.PressTouchButton.
using System.Collections.Generic;

namespace ControlFreak2
{
    public static class CF2Input
    {
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static readonly HashSet<string> buttonsDown = new HashSet<string>(), buttonsUp = new HashSet<string>();

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => buttonsUp.Contains(buttonName);

        internal static void EndFrame()
        {
            buttonsDown.Clear();
            buttonsUp.Clear();
        }

        internal static void Clear()
        {
            axes.Clear();
            EndFrame();
        }
    }
}
