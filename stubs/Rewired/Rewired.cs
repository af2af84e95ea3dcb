// Stand-in for the Rewired input library: player 0 with a keyboard (a host may add joysticks or
// tagged custom controllers). A host presses an action with Player.Press; GetButtonDown is then
// true for the one frame that follows. InputSourceUpdateEvent is raised every frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType { Keyboard, Mouse, Joystick, Custom }

    public class Controller
    {
        public ControllerType type { get; protected set; }
        public string tag { get; set; }
    }

    public class Keyboard : Controller
    {
        public Keyboard() { type = ControllerType.Keyboard; }
    }

    public class Joystick : Controller
    {
        public string hardwareName { get; }
        public Joystick(string hardwareName) { type = ControllerType.Joystick; this.hardwareName = hardwareName; }
    }

    public class CustomController : Controller
    {
        readonly Dictionary<string, float> _Axes = new Dictionary<string, float>();
        readonly Dictionary<string, bool> _Buttons = new Dictionary<string, bool>();
        public CustomController(string tag) { type = ControllerType.Custom; this.tag = tag; }
        public void SetAxisValue(string name, float value) => _Axes[name] = value;
        public void SetButtonValue(string name, bool value) => _Buttons[name] = value;

        /// <summary>The host's view of the element values a feed has set (0 and false when never set).</summary>
        public float AxisValue(string name) => _Axes.TryGetValue(name, out var v) ? v : 0f;
        public bool ButtonValue(string name) => _Buttons.TryGetValue(name, out var v) && v;
    }

    public class Player
    {
        readonly HashSet<string> _Pressed = new HashSet<string>(), _Down = new HashSet<string>();
        public ControllerHelper controllers { get; } = new ControllerHelper();

        internal Player() { Engine.BeforeUpdate += BeginFrame; }

        void BeginFrame()
        {
            _Down.Clear();
            _Down.UnionWith(_Pressed);
            _Pressed.Clear();
        }

        /// <summary>The host's press of an action on a controller (the keyboard when none is named).</summary>
        public void Press(string actionName, Controller from = null)
        {
            _Pressed.Add(actionName);
            controllers.LastActive = from ?? controllers.Keyboard;
        }

        public bool GetButtonDown(string actionName) => _Down.Contains(actionName);

        public class ControllerHelper
        {
            internal Controller LastActive;
            readonly List<Controller> _Custom = new List<Controller>();
            public Keyboard Keyboard { get; } = new Keyboard();
            public List<Joystick> Joysticks { get; } = new List<Joystick>();
            public int joystickCount => Joysticks.Count;
            public Controller GetLastActiveController() => LastActive;
            public void AddController(Controller controller) { if (controller is Joystick j) Joysticks.Add(j); else _Custom.Add(controller); }
            /// <summary>The host's unplugging of a controller: it is no longer the last active one.</summary>
            public void RemoveController(Controller controller) { Joysticks.Remove(controller as Joystick); _Custom.Remove(controller); if (LastActive == controller) LastActive = null; }
            public Controller GetControllerWithTag(ControllerType type, string tag) => _Custom.Find(c => c.type == type && c.tag == tag);
        }
    }

    public static class ReInput
    {
        public static event Action InputSourceUpdateEvent;
        public static bool isReady => true;
        public static PlayerHelper players { get; } = new PlayerHelper();

        static ReInput() { Engine.BeforeUpdate += () => InputSourceUpdateEvent?.Invoke(); }

        public class PlayerHelper
        {
            readonly List<Player> _Players = new List<Player> { new Player() };
            public Player GetPlayer(int playerId) => playerId < _Players.Count ? _Players[playerId] : null;
        }
    }
}
