/*
 * Holds the Wii U GamePad screen. It has inspector-wired containers and controls for entering a
 * name, typing an answer and voting, and events for an entered answer, a house-decoy click and a
 * vote. A State value records which screen applies. Init destroys the object right after base
 * setup, and the request, handler and keyboard methods have empty bodies.
 */
using System.Collections.Generic;
using MLibrary;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;
using InControl;
using DG.Tweening;
using TMPro;
using UnityEngine.CFU;


public class WiiUGamePadUser : Singleton<WiiUGamePadUser> {
    public enum State { Matching, Name, Input, Voting }
    public delegate void StringDelegate(string value);
    public delegate void BasicDelegate();

    public event StringDelegate OnAnswerEntered;
    public event BasicDelegate OnHouseDecoyClicked;
    public event StringDelegate OnAnswerVoted;

    private EventSystem _BaseEventSystem;

    [Header("Containers")]
    [SerializeField]
    private Container _NameContainer;
    [SerializeField]
    private Container _InputContainer;
    [SerializeField]
    private Container _VotingContainer;
    [SerializeField]
    private Container _DefaultContainer;

    [Header("Name Elements")]
    [SerializeField]
    private Button _JoinRoomButton;
    [SerializeField]
    private Button _NameTextButton;
    [SerializeField]
    private Text _NameTextField;

    [Header("Input Elements")]
    [SerializeField]
    private Button _EnterButton;
    [SerializeField]
    private Button _AnswerInputButton;

    [SerializeField]
    private Text _AnswerTextField;
    [SerializeField]
    private TextMeshProUGUI _TitleText;

    [Header("Voting Elements")]
    [SerializeField]
    private GridLayoutGroup _AnswerGrid;
    [SerializeField]
    private WiiUVotingAnswer _AnswerTemplate;
    [SerializeField]
    private Button _VoteButton;

    private Selectable _FocusInput;

    private List<WiiUVotingAnswer> _SpawnedAnswers = new List<WiiUVotingAnswer>();

    private Container _ActiveContainer;

    /// <summary>
    /// These start empty rather than null, so any read before an edit gets an empty string.
    /// </summary>
    private string _NameText = "";
    private string _InputText = "";

    /// <summary>
    /// A serializable wrapper, so each screen's root GameObject can be assigned in the inspector.
    /// </summary>
    [System.Serializable]
    private class Container {
        public GameObject RootContainer;
    }

    /// <summary>
    /// Anyone can read this, but only this class can set it.
    /// </summary>
    public State CurrentState { get; private set; }

    private TouchScreenKeyboard _Keyboard;

    /// <summary>
    /// True while a container is recorded as active; SetFocus uses the same null check to decide
    /// whether to act.
    /// </summary>
    public bool IsContainerActive {
        get { return (_ActiveContainer != null); }
    }
    public TouchScreenKeyboard Keyboard {
        get { return _Keyboard; }
    }

    /// <summary>
    /// Unity's Destroy removes the GameObject at the end of the current frame, so this instance
    /// does not outlive its first frame.
    /// </summary>
    protected override void Init() {
        base.Init();

        Destroy(base.gameObject);
    }
    protected override void OnWillBeDestroyed() {
        base.OnWillBeDestroyed();
    }

    public void RequestClose() {
        
    }
    public void RequestJoin() {
    }
    public void RequestInput(string titleText) {
    }
    public void RequestVote(List<GameController.Answer> votingAnswers) {
    }

    public void HandleNameValueChanged(string newValue) {
    }
    public void HandleAnswerValueChanged(string newValue) {
    }
    public void HandleJoinClick() {
    }
    public void HandleEnterClick() {
    }
    public void HandleHouseDecoyClick() {
    }
    public void HandleVoteClick() {
    }

    public void OnNameInputSelect(GameObject inputObject) {
    }
    public void OnAnswerInputSelect(GameObject inputObject) {
    }
    /// <summary>
    /// Selects the stored input only when a container is active and a focus target is set; in every
    /// other case the call does nothing.
    /// </summary>
    public void SetFocus() {
        if(_ActiveContainer == null)
            return;

        if(_FocusInput != null)
            _FocusInput.Select();
    }

    private IEnumerator OnShowKeyboardCoroutine(GameObject inputObject, bool isName) {
        yield break;
    }
}
