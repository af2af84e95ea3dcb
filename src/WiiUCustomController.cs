/*
 * Feeds Wii U input into a Rewired custom controller that belongs to player 0 and is found by the
 * "WiiUController" tag. Once Rewired is ready, Initialize looks up that controller once. After
 * that, on every Rewired input source update, the cached left-stick axes and the A, B, Plus and X
 * flags are written to the controller's named axes and buttons.
 */
using FenvoMex;
using MLibrary;
using Rewired;
using UnityEngine;

public class WiiUCustomController : MonoBehaviour {
    public const string ControllerTag = "WiiUController";

    private Vector2 _LeftAxis = Vector3.zero;

    private Rewired.CustomController _Controller;

    private bool _APressed;
    private bool _BPressed;

    private bool _PlusPressed;
    private bool _XPressed;

    /// <summary>
    /// NonSerialized keeps this flag out of Unity serialization, so every instance starts with it
    /// false.
    /// </summary>
    [System.NonSerialized]
    private bool _Initialized;

    /// <summary>
    /// Subscribes to InputSourceUpdateEvent only once the controller is found.
    /// </summary>
    private void Initialize() {
        Debug.Log("[WiiU] Initializing ReWired");

        Player firstPlayer = ReInput.players.GetPlayer(0);

        if(firstPlayer != null)
            _Controller = (CustomController)firstPlayer.controllers.GetControllerWithTag(ControllerType.Custom, ControllerTag);

        if(_Controller == null)
            Debug.LogError("[WiiU] A matching controller was not found for: " + ControllerTag);
        else
            ReInput.InputSourceUpdateEvent += OnInputSourceUpdate;

        // This is set even when no controller matched, so Update never repeats the lookup and the
        // error is logged only once.
        _Initialized = true;
    }
    /// <summary>
    /// Runs only when a controller was found, because the subscription is made only in that case,
    /// so the setters below never see a null _Controller.
    /// </summary>
    private void OnInputSourceUpdate() {
        SetControllerAxisValues();
        SetControllerButtonValues();
    }

    private void SetControllerAxisValues() {
        _Controller.SetAxisValue("HorizontalAxis", _LeftAxis.x);
        _Controller.SetAxisValue("VerticalAxis", _LeftAxis.y);
    }
    private void SetControllerButtonValues() {
        _Controller.SetButtonValue("A", _APressed);
        _Controller.SetButtonValue("B", _BPressed);

        _Controller.SetButtonValue("Plus", _PlusPressed);
        _Controller.SetButtonValue("X", _XPressed);
    }

    /// <summary>
    /// Initializes at once if Rewired is already ready; otherwise Update tries again each frame
    /// until ReInput.isReady turns true.
    /// </summary>
    private void Awake() {
        if(ReInput.isReady)
            Initialize();
    }
    /// <summary>
    /// Removing a handler that was never added leaves the event unchanged, so this is fine when no
    /// controller was found.
    /// </summary>
    private void OnDestroy() {
        ReInput.InputSourceUpdateEvent -= OnInputSourceUpdate;
    }
    private void Update() {
        if(!ReInput.isReady)
            return;

        if(!_Initialized)
            Initialize();
    }
}
