// Stand-in for the game's CTC panel: the controller whose game object holds the panel's keys, the
// signal storage that a loaded map has, and the names of the panel's keys.
using UnityEngine;

namespace Track.Signals
{
    public class CTCPanelController : MonoBehaviour
    {
        public static CTCPanelController Shared { get; private set; } = null!;

        public CTCPanelController()
        {
            Shared = this;
        }
    }

    public class SignalStorage : MonoBehaviour
    {
    }

    public static class CTCKeys
    {
        public static string Knob(string id) => $"knob-{id}";
        public static string Button(string id) => $"button-{id}";
        public static string BlockOccupancy(string id) => $"block-{id}";
        public static string InterlockingDirection(string id) => $"direction-{id}";
        public static string SwitchPosition(string id) => $"switch-{id}";
    }
}
