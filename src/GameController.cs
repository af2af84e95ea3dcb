/*
 * Runs a round-based party game on the host as a state machine. Coroutines move it through
 * introduction, input collection, answer reveal, voting and results, while socket events from
 * player devices fill per-round answer and vote tables. ChangeState stops the running state
 * coroutine, runs EndState for the old state, then StartState for the new one; Update ticks the
 * input and voting timers through UpdateState. Input is gathered for every round first, then
 * _CurrentRound goes back to 0 so voting walks the rounds again, then back to 0 again for results.
 * Subclasses supply scores, time limits, round count and texts, and user events keep the score
 * tiles in UserContent in step with UserManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DG.Tweening;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start reads Timer, RoomCodeText and Rewired player 0, so the Inspector fields must be assigned
/// before the first frame.
/// </summary>
public abstract class GameController : MonoBehaviour
{
    /// <summary>
    /// None is the default value of _CurrentState, so the first ChangeState(Introduction) from
    /// Start differs from the current state and is not skipped.
    /// </summary>
    public enum State
    {
        None,
        Introduction,
        RevealPrompt,
        InputCheck,
        WaitForInput,
        RevealAnswers,
        VotingCheck,
        WaitForVoting,
        PreRevealResults,
        RevealResults,
        PostResults,
        EndOfGame
    };

    /// <summary>
    /// Player is typed by a user. Punt is a house answer stored under a user who punted or ran out
    /// of time. House is added by the game under a fresh user with ID HOUSE.
    /// </summary>
    public enum AnswerType
    {
        None,
        Player,
        House,
        Punt
    };

    /// <summary>
    /// One entry in a round's answer list. Voters send back the author's User.ID, and FindAnswer
    /// resolves that ID, so player and punt entries are only added when no entry exists yet for
    /// that ID.
    /// </summary>
    public class Answer
    {
        public UserManager.User User
        {
            get;
            private set;
        }

        public AnswerType Type
        {
            get;
            private set;
        }

        public string Value
        {
            get;
            private set;
        }

        /// <summary>
        /// Incremented once per accepted vote in HandleMessageReceived; read by ResolveVote for the
        /// sweep check and by CalculateVoteOrderedInput.
        /// </summary>
        public int Votes
        {
            get;
            set;
        }

        public Answer(UserManager.User user, AnswerType type, string value)
        {
            User = user;
            Type = type;
            Value = value;
        }
    }

    /// <summary>
    /// Anchored Y values for UserContent: RevealAnswers tweens it down to the hide value over one
    /// second, and WaitForVoting snaps it back to the show value.
    /// </summary>
    private const float TICKET_SHOW_POSITION = 74.0f;
    private const float TICKET_HIDE_POSITION = -160.0f;

    public GameObject UserTemplate;
    public RectTransform UserContent;
    public GameTimer Timer;
    public TextMeshProUGUI RoomCodeText;
    public GameObject TotalScoreContainer;
    public RectTransform TotalScoreUserContent;

    /// <summary>
    /// Indexed by round; the arrays are created when Introduction starts with RoundCount entries,
    /// so this is null before then.
    /// </summary>
    public List<Answer>[] UserInput
    {
        get
        {
            return _UserInput;
        }
    }

    /// <summary>
    /// Per round, maps a voter's user ID to the Answer they picked.
    /// </summary>
    public Dictionary<string, Answer>[] UserVotes
    {
        get
        {
            return _UserVotes;
        }
    }

    /// <summary>
    /// Added to an answer's author once for each vote that answer gets in ResolveVote.
    /// </summary>
    protected abstract int PlayerAnswerPickedScore
    {
        get;
    }

    /// <summary>
    /// Added to the voter, not the author, when the picked answer is a house answer; the tile plays
    /// the house animation and the Buzzer sound.
    /// </summary>
    protected abstract int PlayerPicksHouseScore
    {
        get;
    }

    /// <summary>
    /// Added to the user whose punted answer drew a vote, once per such vote.
    /// </summary>
    protected abstract int PlayerPuntedAnswerPickedScore
    {
        get;
    }

    /// <summary>
    /// Added to each voter who picked a punted answer; the score changes during the vote loop, but
    /// the animation runs after it.
    /// </summary>
    protected abstract int PlayerPicksPuntScore
    {
        get;
    }

    /// <summary>
    /// Seconds allowed for input; truncated elapsed seconds are subtracted from it for the warnings
    /// and the display.
    /// </summary>
    protected abstract int InputTimeLimit
    {
        get;
    }

    protected abstract int VotingTimeLimit
    {
        get;
    }

    /// <summary>
    /// Sizes the per-round arrays and bounds each pass of _CurrentRound.
    /// </summary>
    protected abstract int RoundCount
    {
        get;
    }

    /// <summary>
    /// When false, the last input round sends disablePunt true, and users who miss that round get
    /// no punted answer.
    /// </summary>
    protected abstract bool AllowPuntOnFinalAnswer
    {
        get;
    }

    /// <summary>
    /// When true, the timer stays hidden and does not count until the round's first answer or
    /// ballot arrives.
    /// </summary>
    protected abstract bool WaitForFirstUserBeforeStartingTimer
    {
        get;
    }

    protected abstract string TaskDescriptionText
    {
        get;
    }

    /// <summary>
    /// Upper-cases typed answers and house answers with the invariant culture, so the equal-answer
    /// check in WaitForVoting ignores case.
    /// </summary>
    protected abstract bool CapitalizeAnswers
    {
        get;
    }

    protected abstract string WaitingMessage
    {
        get;
    }

    /// <summary>
    /// Score tiles, kept in the same order as the indices set by AddUser.
    /// </summary>
    protected List<UserScore> _UserScores = new List<UserScore>();
    protected List<Answer>[] _UserInput;
    protected Dictionary<string, Answer>[] _UserVotes;
    /// <summary>
    /// Per round, IDs of voters whose vote named no answer; they count as having voted so the round
    /// can end, but they score nothing.
    /// </summary>
    protected List<string>[] _UserVotesMissing;
    protected State _CurrentState;
    /// <summary>
    /// Shared by three passes (input, voting, results); each pass resets it to 0 when it finishes.
    /// </summary>
    protected int _CurrentRound = 0;
    protected Player _PlayerController;

    /// <summary>
    /// _HouseAnswers is the full pool from SetHouseAnswers; _UnusedHouseAnswers is drawn from
    /// without repeats and refilled from the pool when empty.
    /// </summary>
    private List<string> _HouseAnswers = new List<string>();
    private List<string> _UnusedHouseAnswers = new List<string>();

    /// <summary>
    /// Seconds counted by UpdateState in the two waiting states. _TimeElapsedCheck keeps the
    /// timeout coroutine from starting again on later frames.
    /// </summary>
    private float _CurrentTimeElapsed;
    private bool _TimeElapsedCheck;
    /// <summary>
    /// Each warning plays once per waiting phase: the thirty-second one only outside the final
    /// round, the fifteen-second one only in it.
    /// </summary>
    private bool _ThirtySecondWarningPlayed;
    private bool _FifteenSecondWarningPlayed;
    private AudioSource _TickingSound;
    /// <summary>
    /// Keeps overlapping socket closes from starting a second reconnection wait.
    /// </summary>
    private bool _WaitingForRoomConnection;
    /// <summary>
    /// Handle of the running transition coroutine, so ChangeState can stop it before starting
    /// another.
    /// </summary>
    private IEnumerator _CurrentStateCoroutine;
    /// <summary>
    /// Set by the socket-closed event and cleared by the next Update, which starts the reconnection
    /// check from there.
    /// </summary>
    private bool _SocketClosedThisFrame;

    /// <summary>
    /// Registers the four device events and the user lifecycle handlers before Introduction begins;
    /// OnDestroy removes the same set.
    /// </summary>
    private void Start()
    {
        Singleton<WebSocketsManager>.Instance.RegisterCallback(HandleMessageReceived);
        Singleton<WebSocketsManager>.Instance.RegisterEvent("user.sendInput");
        Singleton<WebSocketsManager>.Instance.RegisterEvent("user.sendVote");
        Singleton<WebSocketsManager>.Instance.RegisterEvent("user.sendPunt");
        Singleton<WebSocketsManager>.Instance.RegisterEvent("user.sendReaction");

        Singleton<WebSocketsManager>.Instance.OnSocketClosed += HandleSocketClosed;

        Singleton<UserManager>.Instance.OnUserConnected += HandleUserConnected;
        Singleton<UserManager>.Instance.OnUserReconnected += HandleUserReconnected;
        Singleton<UserManager>.Instance.OnUserDisconnected += HandleUserDisconnected;
        Singleton<UserManager>.Instance.OnUserPruned += HandleUserPruned;

        // Player 0 supplies the Pause button read in Update.
        _PlayerController = ReInput.players.GetPlayer(0);

        Timer.Hide();
        RoomCodeText.text = Singleton<WebSocketsManager>.Instance.RoomCode;

        Singleton<WebSocketsManager>.Instance.UpdateWaitMessage(WaitingMessage, false);

        ChangeState(State.Introduction);        
    }

    private void Update()
    {
        // The close handler only raises this flag. One check coroutine starts per raised flag, and
        // the _WaitingForRoomConnection guard stops duplicates.
        if (_SocketClosedThisFrame)
        {
            _SocketClosedThisFrame = false;
            StartCoroutine(CheckForErrorsAndDisconnections());
        }

        UpdateState(_CurrentState);

        // Pause opens the menu only when neither the menu nor another popup is already open.
        if (!Singleton<MenuPopupController>.Instance.IsOpen && !Singleton<PopupManager>.Instance.IsPopupOpen)
        {
            bool blockingPopupOpen = false;
            if (_PlayerController.GetButtonDown("Pause") && !blockingPopupOpen)
            {
                Singleton<MenuPopupController>.Instance.OpenPopup();
            }
        }
    }

    private void OnDestroy()
    {
        // Singletons may already be gone during teardown, so each one is only touched while
        // Initialized.
        if (Singleton<WebSocketsManager>.Initialized)
        {
            Singleton<WebSocketsManager>.Instance.UnregisterCallback(HandleMessageReceived);
            Singleton<WebSocketsManager>.Instance.UnregisterEvent("user.sendInput");
            Singleton<WebSocketsManager>.Instance.UnregisterEvent("user.sendVote");
            Singleton<WebSocketsManager>.Instance.UnregisterEvent("user.sendPunt");
            Singleton<WebSocketsManager>.Instance.UnregisterEvent("user.sendReaction");

            Singleton<WebSocketsManager>.Instance.OnSocketClosed -= HandleSocketClosed;
        }

        if (Singleton<UserManager>.Initialized)
        {
            Singleton<UserManager>.Instance.OnUserConnected -= HandleUserConnected;
            Singleton<UserManager>.Instance.OnUserReconnected -= HandleUserReconnected;
            Singleton<UserManager>.Instance.OnUserDisconnected -= HandleUserDisconnected;
            Singleton<UserManager>.Instance.OnUserPruned -= HandleUserPruned;
        }
    }

    /// <summary>
    /// Only one transition coroutine is tracked. The previous one is stopped first, so a wait
    /// inside its StartState, such as the one-second pause in RevealAnswers, cannot finish after
    /// the new state begins.
    /// </summary>
    protected void ChangeState(State state)
    {
        if (_CurrentStateCoroutine != null)
        {
            StopCoroutine(_CurrentStateCoroutine);
        }

        _CurrentStateCoroutine = ChangeStateInternal(state);
        StartCoroutine(_CurrentStateCoroutine);
    }

    /// <summary>
    /// Runs once when a state is entered. InputCheck, VotingCheck, PreRevealResults and PostResults
    /// move on by themselves through ChangeState; the two waiting states hand control to
    /// UpdateState and the message handlers.
    /// </summary>
    protected virtual IEnumerator StartState(State state)
    {
        switch (state)
        {
            case State.Introduction:
                // Tiles are built for users already known; later arrivals are added by
                // HandleUserConnected.
                for (int i = 0; i < Singleton<UserManager>.Instance.Users.Count; i++)
                {
                    AddUser(Singleton<UserManager>.Instance.Users[i]);
                }

                // The per-round tables are created here, so the handlers that index them assume
                // Introduction has already started.
                _UserInput = new List<Answer>[RoundCount];
                _UserVotes = new Dictionary<string, Answer>[RoundCount];
                _UserVotesMissing = new List<string>[RoundCount];

                for (int i = 0; i < RoundCount; i++)
                {
                    _UserInput[i] = new List<Answer>();
                    _UserVotes[i] = new Dictionary<string, Answer>();
                    _UserVotesMissing[i] = new List<string>();
                }

                Singleton<WebSocketsManager>.Instance.UpdateWaitMessage("WAIT FOR PLAYER ANSWERS...");               
                break;
            case State.InputCheck:
                // Waits for the inactive-user check to finish before requesting input.
                yield return Singleton<InactiveUsersController>.Instance.CheckForInactiveUsers();
                ChangeState(State.WaitForInput);
                break;
            case State.WaitForInput:
                // Re-arms both warnings and hides every tile; each tile reappears through ShowUser
                // when its user answers.
                _ThirtySecondWarningPlayed = false;
                _FifteenSecondWarningPlayed = false;
                ResetUserScoreElements();

                // Every user gets the same payload: disablePunt, which is true only in the final
                // round when punting is off there, plus the task text.
                JSONObject json = new JSONObject();
                AddDisablePuntField(json);
                json.AddField("taskText", TaskDescriptionText);
                
                for (int i = 0; i < Singleton<UserManager>.Instance.Users.Count; i++)
                {                
                    Singleton<WebSocketsManager>.Instance.SendEvent("game.requestInput", Singleton<UserManager>.Instance.Users[i].SocketID, json);
                }

                // Shows the full limit before the first tick, because _CurrentTimeElapsed was
                // zeroed when the previous phase ended.
                RefreshInputTimerText();
                break;
            case State.RevealAnswers:
                // Tiles slide down while the bell plays; the one-second wait lasts as long as the
                // tween.
                UserContent.DOAnchorPosY(TICKET_HIDE_POSITION, 1.0f).SetEase(Ease.InExpo);
                _CurrentTimeElapsed = 0;
                _TimeElapsedCheck = false;
                Timer.Hide();

                if (_TickingSound != null)
                {
                    _TickingSound.Stop();
                    _TickingSound = null;
                }

                Singleton<AudioManager>.Instance.StopMusic();
                Singleton<AudioManager>.Instance.PlaySound(Sounds.Event.Generic.Bell);

                yield return Yielders.Seconds(1.0f);
                break;
            case State.VotingCheck:
                ChangeState(State.WaitForVoting);
                break;
            case State.WaitForVoting:
                // Snaps the tiles back to the show position without a tween, then hides all of
                // them so each reappears as its owner votes.
                UserContent.anchoredPosition = new Vector2(UserContent.anchoredPosition.x, TICKET_SHOW_POSITION);
                ResetUserScoreElements();

                // One option list goes to every user as a vote request and to every spectator as a
                // reaction request. Each option carries its author's ID, which is the value sent
                // back as the vote.
                JSONObject voteRequest = new JSONObject(JSONObject.Type.OBJECT);
                JSONObject options = new JSONObject(JSONObject.Type.ARRAY);
                voteRequest.AddField("options", options);

                foreach (Answer userInput in _UserInput[_CurrentRound])
                {
                    JSONObject optionObject = new JSONObject(JSONObject.Type.OBJECT);
                    optionObject.AddField("userID", userInput.User.ID);
                    // The text is percent-escaped, UTF-8 encoded, then Base64 encoded, so a client
                    // must undo all three steps. For example, "A B" becomes "A%20B" and then
                    // "QSUyMEI=".
                    string encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(System.Uri.EscapeDataString(userInput.Value)));
                    optionObject.AddField("text", encoded);
                    options.Add(optionObject);
                }

                for (int i = 0; i < Singleton<UserManager>.Instance.Users.Count; i++)
                {
                    Singleton<WebSocketsManager>.Instance.SendEvent("game.requestVote", Singleton<UserManager>.Instance.Users[i].SocketID, voteRequest);
                }

                for (int i = 0; i < Singleton<UserManager>.Instance.Spectators.Count; i++)
                {
                    Singleton<WebSocketsManager>.Instance.SendEvent("game.requestReaction", Singleton<UserManager>.Instance.Spectators[i].SocketID, voteRequest);
                }

                // Uses GameManager.CurrentRound, not _CurrentRound: values below 2 play nothing, 2
                // plays one line, and anything higher plays another.
                if (Singleton<GameManager>.Instance.CurrentRound == 2)
                {
                    Singleton<AudioManager>.Instance.PlayVoiceOver(Sounds.Event.Generic.VotingRound2, Singleton<GameManager>.Instance.GetVotingRound2VO());
                }
                else if (Singleton<GameManager>.Instance.CurrentRound > 2)
                {
                    Singleton<AudioManager>.Instance.PlayVoiceOver(Sounds.Event.Generic.VotingTime, Singleton<GameManager>.Instance.GetVotingTimeVO());
                }

                // Achievement scan over typed answers only; punt and house entries are skipped.
                List<Answer> input = _UserInput[_CurrentRound];
                foreach (Answer userInput in input)
                {
                    if (userInput.Type == AnswerType.Player)
                    {
                        // Counts player answers with the same text, this one included. With three
                        // equal answers, the two- and three-answer events each fire three times,
                        // once per matching answer visited by the loop.
                        List<Answer> inputFound = input.FindAll(x => x.Type == AnswerType.Player && x.Value.Equals(userInput.Value));

                        if (inputFound.Count >= 2)
                        {
                            Singleton<AchievementManager>.Instance.SendEvent("TWO_EQUAL_ANSWERS");
                        }
                        if (inputFound.Count >= 3)
                        {
                            Singleton<AchievementManager>.Instance.SendEvent("THREE_EQUAL_ANSWERS");
                        }
                        if (inputFound.Count >= 4)
                        {
                            Singleton<AchievementManager>.Instance.SendEvent("FOUR_EQUAL_ANSWERS");
                        }
                        if (inputFound.Count >= 5)
                        {
                            Singleton<AchievementManager>.Instance.SendEvent("FIVE_EQUAL_ANSWERS");
                        }
                        if (inputFound.Count >= 6)
                        {
                            Singleton<AchievementManager>.Instance.SendEvent("SIX_EQUAL_ANSWERS");
                        }
                        // Matches a fixed run of five identical emoji anywhere in the text.
                        if (userInput.Value.Contains("💩💩💩💩💩"))
                        {
                            Singleton<AchievementManager>.Instance.SendEvent("FIVE_POO_EMOJI_ENTERED");
                        }
                        // Walks the text one UTF-16 code unit at a time. Each character found in
                        // the emoji font's table sends the event, so several emoji send it several
                        // times.
                        for (int i = 0; i < userInput.Value.Length; i++)
                        {
                            // Check to see if this is a surrogate (emoji) pair 
                            if (char.IsHighSurrogate(userInput.Value[i]) && i + 1 < userInput.Value.Length && char.IsLowSurrogate(userInput.Value[i + 1]))
                            {
                                // Joins the high and low halves into one code point, the key used
                                // by the font's character table.
                                int utf32 = char.ConvertToUtf32(userInput.Value[i], userInput.Value[i + 1]);
                                i++; // Address the surrogate pair has as one character

                                if (Singleton<GameManager>.Instance.EmojiFont.characterDictionary.ContainsKey(utf32))
                                {
                                    Singleton<AchievementManager>.Instance.SendEvent("EMOJI_ENTERED");
                                }
                            }
                            // Check to see if we're within the right bounds to be a char with an emoji replacement
                            else if (userInput.Value[i] >= 8592 && Singleton<GameManager>.Instance.EmojiFont.characterDictionary.ContainsKey(userInput.Value[i]))
                            {
                                // Single code units at or above 8592 that the emoji font also maps
                                // count as emoji too.
                                Singleton<AchievementManager>.Instance.SendEvent("EMOJI_ENTERED");
                            }
                        }
                    }
                }
                break;
            case State.PreRevealResults:
                // Closes the last voting round: resets and hides the timer, stops ticking, plays
                // the bell, waits one second, then starts results.
                _CurrentTimeElapsed = 0;
                _TimeElapsedCheck = false;
                Timer.Hide();

                if (_TickingSound != null)
                {
                    _TickingSound.Stop();
                    _TickingSound = null;
                }

                Singleton<AudioManager>.Instance.PlaySound(Sounds.Event.Generic.Bell);

                yield return Yielders.Seconds(1.0f);

                ChangeState(State.RevealResults);
                break;
            case State.RevealResults:
                _CurrentTimeElapsed = 0;
                _TimeElapsedCheck = false;
                Timer.Hide();
                break;
            case State.PostResults:
                // Sends an achievement event for each answer in this round with five or more
                // votes, then moves to the next results round.
                foreach (Answer answer in _UserInput[_CurrentRound])
                {
                    if (answer.Votes >= 5)
                    {
                        Singleton<AchievementManager>.Instance.SendEvent("FIVE_VOTES_FOR_ONE_ANSWER");
                    }
                }

                _CurrentRound += 1;
                _FifteenSecondWarningPlayed = false;
                _CurrentTimeElapsed = 0;
                _TimeElapsedCheck = false;

                // With RoundCount 3, leaving round 2 makes it 3, so EndOfGame follows and
                // _CurrentRound is 0 again.
                if (_CurrentRound >= RoundCount)
                {
                    _CurrentRound = 0;
                    ChangeState(State.EndOfGame);
                }
                else
                {
                    ChangeState(State.RevealResults);
                }
                break;
            case State.EndOfGame:
                // Adds one disconnected round to each user who is still disconnected when the game
                // ends.
                for (int i = 0; i < Singleton<UserManager>.Instance.Users.Count; i++)
                {
                    UserManager.User user = Singleton<UserManager>.Instance.Users[i];
                    if (user.CurrentState == UserManager.User.State.Disconnected)
                    {
                        user.RoundsDisconnected += 1;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Runs every frame for the current state. Only the two waiting states tick a timer, and both
    /// freeze while ShouldGameBePaused is true.
    /// </summary>
    protected virtual void UpdateState(State state)
    {
        switch (state)
        {
            case State.WaitForInput:
                if (!ShouldGameBePaused())
                {                    
                    // Until the first answer arrives the timer neither shows nor counts, so the
                    // limit runs from the first submission.
                    if (WaitForFirstUserBeforeStartingTimer && _UserInput[_CurrentRound].Count <= 0)
                    {
                        return;
                    }

                    Timer.Show();

                    _CurrentTimeElapsed += Time.deltaTime;
                    RefreshInputTimerText();

                    // Compares whole seconds left. With a 90-second limit and 60.7 seconds
                    // elapsed, 90 - 60 = 30, which triggers the thirty-second warning outside the
                    // final round; the final round waits for 15 instead.
                    if ((InputTimeLimit - (int)_CurrentTimeElapsed) <= 30.0f && !_ThirtySecondWarningPlayed && !Singleton<GameManager>.Instance.IsFinalRound)
                    {
                        Singleton<AudioManager>.Instance.PlayVoiceOver(Sounds.Event.Generic.ThirtySecondWarning, Singleton<GameManager>.Instance.GetThirtySecondWarningVO());
                        Singleton<AudioManager>.Instance.PlaySound(Singleton<GameManager>.Instance.TimerAlarm, 0.8f);

                        Timer.Shake(2.0f);

                        _ThirtySecondWarningPlayed = true;

                        _TickingSound = Singleton<AudioManager>.Instance.PlaySound(Singleton<GameManager>.Instance.Tick30s);
                    }
                    else if ((InputTimeLimit - (int)_CurrentTimeElapsed) <= 15.0f && !_FifteenSecondWarningPlayed && Singleton<GameManager>.Instance.IsFinalRound)
                    {
                        Singleton<AudioManager>.Instance.PlayVoiceOver(Sounds.Event.Generic.FifteenSecondWarning, Singleton<GameManager>.Instance.GetFifteenSecondWarningVO());
                        Singleton<AudioManager>.Instance.PlaySound(Singleton<GameManager>.Instance.TimerAlarm, 0.8f);

                        Timer.Shake(2.0f);

                        _FifteenSecondWarningPlayed = true;

                        _TickingSound = Singleton<AudioManager>.Instance.PlaySound(Singleton<GameManager>.Instance.Tick15s);
                    }

                    // On timeout the flag lets HandleFinalInputReceived start once; that coroutine
                    // fills missing answers, moves the round on and clears the flag.
                    if (_CurrentTimeElapsed >= InputTimeLimit && !_TimeElapsedCheck)
                    {
                        _TimeElapsedCheck = true;

                        if (_TickingSound != null)
                        {
                            _TickingSound.Stop();
                        }

                        StartCoroutine(HandleFinalInputReceived());
                    }
                }

                break;
            case State.WaitForVoting:
                if (!ShouldGameBePaused())
                {
                    // Either a recorded vote or a recorded miss counts as the first ballot that
                    // starts the voting timer.
                    if (WaitForFirstUserBeforeStartingTimer && _UserVotes[_CurrentRound].Count <= 0 && _UserVotesMissing[_CurrentRound].Count <= 0)
                    {
                        return;
                    }

                    Timer.Show();

                    // Here the warnings are checked before the time advances, unlike in input, so
                    // they use the previous frame's elapsed value.
                    if ((VotingTimeLimit - (int)_CurrentTimeElapsed) <= 30.0f && !_ThirtySecondWarningPlayed && !Singleton<GameManager>.Instance.IsFinalRound)
                    {
                        Singleton<AudioManager>.Instance.PlayVoiceOver(Sounds.Event.Generic.ThirtySecondWarning, Singleton<GameManager>.Instance.GetThirtySecondWarningVO());
                        Singleton<AudioManager>.Instance.PlaySound(Singleton<GameManager>.Instance.TimerAlarm, 0.8f);

                        Timer.Shake(2.0f);

                        _ThirtySecondWarningPlayed = true;

                        _TickingSound = Singleton<AudioManager>.Instance.PlaySound(Singleton<GameManager>.Instance.Tick30s);
                    }
                    else if ((VotingTimeLimit - (int)_CurrentTimeElapsed) <= 15.0f && !_FifteenSecondWarningPlayed && Singleton<GameManager>.Instance.IsFinalRound)
                    {
                        Singleton<AudioManager>.Instance.PlayVoiceOver(Sounds.Event.Generic.FifteenSecondWarning, Singleton<GameManager>.Instance.GetFifteenSecondWarningVO());
                        Singleton<AudioManager>.Instance.PlaySound(Singleton<GameManager>.Instance.TimerAlarm, 0.8f);

                        Timer.Shake(2.0f);

                        _FifteenSecondWarningPlayed = true;

                        _TickingSound = Singleton<AudioManager>.Instance.PlaySound(Singleton<GameManager>.Instance.Tick15s);
                    }

                    _CurrentTimeElapsed += Time.deltaTime;
                    RefreshVotingTimerText();

                    // On timeout the flag lets HandleFinalVoteReceived start once; that coroutine
                    // clears the flag when it moves on.
                    if (_CurrentTimeElapsed >= VotingTimeLimit && !_TimeElapsedCheck)
                    {
                        _TimeElapsedCheck = true;

                        if (_TickingSound != null)
                        {
                            _TickingSound.Stop();
                        }

                        StartCoroutine(HandleFinalVoteReceived());
                    }
                }

                break;
        }
    }

    /// <summary>
    /// Runs before a state is left; the base does nothing, and ChangeStateInternal waits for an
    /// override to finish before the new state starts.
    /// </summary>
    protected virtual IEnumerator EndState(State state)
    {
        yield break;
    }

    /// <summary>
    /// Looks up the current round's answer by author ID and compares it with fixed strings. Each
    /// match sends achievement events and waits for its sound to end. The first check is
    /// case-insensitive and only fires while its GameManager flag is unset, then sets that flag.
    /// </summary>
    protected IEnumerator ResolveInput(string inputID)
    {
        Answer userInput = _UserInput[_CurrentRound].Find(x => x.User.ID.Equals(inputID));
        if (userInput != null && userInput.Value != null)
        {
            if (!Singleton<GameManager>.Instance.HatsSecretCodeTriggered && userInput.Value.ToLowerInvariant().Equals("alexmorganinsultsyourhat.wav"))
            {
                Singleton<GameManager>.Instance.HatsSecretCodeTriggered = true;
                Singleton<AchievementManager>.Instance.SendEvent("SECRET_CODE_ENTERED");
                yield return Singleton<AudioManager>.Instance.PlaySoundAndWait(Singleton<GameManager>.Instance.HatsSecretCode);
            }

            if (userInput.Value.Equals("no 🍑🍑 no 🍆🍆"))
            {
                Singleton<AchievementManager>.Instance.SendEvent("SECRET_CODE_ENTERED");
                yield return Singleton<AudioManager>.Instance.PlaySoundAndWait(Singleton<GameManager>.Instance.PeachesEggplantsCode);
            }

            if (userInput.Value.Equals("💀💀💀💀💀💀"))
            {
                Singleton<AchievementManager>.Instance.SendEvent("SECRET_CODE_ENTERED");
                Singleton<AchievementManager>.Instance.SendEvent("EGG_CODE_CRACKED");
                yield return Singleton<AudioManager>.Instance.PlaySoundAndWait(Singleton<GameManager>.Instance.SixSkullsSecretCode);
            }
        }
    }

    /// <summary>
    /// Scores every vote for the answer written by inputID in the current round. It plays that
    /// answer's jingle, then each scored vote with a half-second gap, then a sweep line, and last
    /// the punt voters' animations.
    /// </summary>
    protected IEnumerator ResolveVote(string inputID)
    {
        Answer votedAnswer = _UserInput[_CurrentRound].Find(x => x.User.ID.Equals(inputID));

        // House and punt answers open with a jingle, and player answers have none. The first punt
        // win for a new player uses the tutorial lines and clears IsFirstDecoy, so later wins use
        // the normal set.
        switch (votedAnswer.Type)
        {
            case AnswerType.House:
                yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait(Sounds.Event.Generic.JinglesVoteWin, Singleton<GameManager>.Instance.GetHouseAnswerClips());
                break;
            case AnswerType.Punt:
                if (Singleton<GameManager>.Instance.NewPlayer && Singleton<GameManager>.Instance.IsFirstDecoy)
                {
                    yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait(Sounds.Event.Generic.JinglesDecoyWin, Singleton<GameManager>.Instance.GetTutorialDecoyClips());
                    Singleton<GameManager>.Instance.IsFirstDecoy = false;
                }
                else
                {
                    yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait(Sounds.Event.Generic.JinglesDecoyWin, Singleton<GameManager>.Instance.GetDecoyClips());
                }
                break;
        }

        List<UserScore> puntVoters = new List<UserScore>();

        foreach (KeyValuePair<string, Answer> voterVote in _UserVotes[_CurrentRound])
        {
            string userID = voterVote.Key;
            Answer userVote = voterVote.Value;

            // For player and punt answers, a vote is skipped when the answer's author is no longer
            // in Users or the voter can't be found. House votes skip this check because the House
            // user is never in Users.
            if (votedAnswer.Type != AnswerType.House && (!Singleton<UserManager>.Instance.Users.Contains(userVote.User) || Singleton<UserManager>.Instance.FindUser(userID) == null))
            {
                continue;
            }

            // Every vote of the round is visited, but only those whose answer belongs to inputID
            // are scored.
            if (userVote.User.ID.Equals(inputID))
            {
                switch (userVote.Type)
                {
                    case AnswerType.Player:
                        // The author gains PlayerAnswerPickedScore once per vote, so three votes
                        // add it three times, each with its own animation.
                        userVote.User.Score += PlayerAnswerPickedScore;

                        UserScore userScore = FindUserScore(userVote.User.ID);
                        userScore.PlayAnswerAnim(PlayerAnswerPickedScore);
                        yield return userScore.RefreshScore(Sounds.Event.TPoints.Register);
                        break;
                    case AnswerType.House:
                        // For a house answer the voter looked up by userID is scored, not the
                        // answer's author.
                        Singleton<UserManager>.Instance.FindUser(userID).Score += PlayerPicksHouseScore;
                        UserScore voterScore = FindUserScore(userID);
                        voterScore.PlayHouseAnim(PlayerPicksHouseScore);
                        yield return voterScore.RefreshScore("Buzzer");
                        break;
                    case AnswerType.Punt:
                        // Both sides change. The punted answer's author gets
                        // PlayerPuntedAnswerPickedScore and the voter gets PlayerPicksPuntScore;
                        // the voter's tile is queued for the animation pass after the loop.
                        UserManager.User user = Singleton<UserManager>.Instance.FindUser(userID);
                        userVote.User.Score += PlayerPuntedAnswerPickedScore;
                        user.Score += PlayerPicksPuntScore;

                        UserScore answerScore = FindUserScore(userVote.User.ID);
                        answerScore.PlayAnswerAnim(PlayerPuntedAnswerPickedScore);
                        yield return answerScore.RefreshScore(Sounds.Event.TPoints.Register);

                        UserScore puntScore = FindUserScore(userID);
                        puntVoters.Add(puntScore);
                        break;
                    default:
                        // Any other answer type skips the half-second gap.
                        continue;
                }

                yield return Yielders.Seconds(0.5f);
            }
        }

        // The sweep line needs 6 entries with at least 4 votes, or 7 entries with at least 5.
        // House and punt entries count, so five player answers plus one house answer make 6.
        if ((_UserInput[_CurrentRound].Count == 6 && votedAnswer.Votes >= 4) ||
            (_UserInput[_CurrentRound].Count == 7 && votedAnswer.Votes >= 5))
        {
            yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait(Sounds.Event.Generic.VoteSweep, Singleton<GameManager>.Instance.GetVoteSweepClips());
        }

        if (votedAnswer.Type == AnswerType.Punt)
        {
            // Animates the punt voters' points in the order their votes were visited, each with a
            // half-second gap.
            for (int i = 0; i < puntVoters.Count; i++)
            {
                puntVoters[i].PlayDecoyAnim(PlayerPicksPuntScore);
                yield return puntVoters[i].RefreshScore(Sounds.Event.TPoints.Decoy);
                yield return Yielders.Seconds(0.5f);
            }
        }
    }

    /// <summary>
    /// Returns the current round's answers that have at least one vote, sorted by ascending vote
    /// count. List.Sort is not stable, so tied answers can come out in any order.
    /// </summary>
    protected List<Answer> CalculateVoteOrderedInput()
    {
        List<Answer> output = new List<Answer>();
        output.AddRange(_UserInput[_CurrentRound].FindAll(x => x.Votes > 0));
        output.Sort((a, b) => a.Votes.CompareTo(b.Votes));
        return output;
    }
    
    /// <summary>
    /// Clearing the unused list means the next RandomHouseAnswer refills from the new pool.
    /// </summary>
    protected void SetHouseAnswers(List<string> houseAnswers)
    {
        _HouseAnswers.Clear();
        _UnusedHouseAnswers.Clear();
        _HouseAnswers.AddRange(houseAnswers);
    }

    /// <summary>
    /// Asking for the current state does nothing. Otherwise the old state's EndState finishes
    /// before _CurrentState changes and the new state's StartState runs.
    /// </summary>
    private IEnumerator ChangeStateInternal(State state)
    {
        if (state == _CurrentState)
        {
            yield break;
        }

        yield return EndState(_CurrentState);

        _CurrentState = state;

        yield return StartState(_CurrentState);
    }

    /// <summary>
    /// Routes device events by name. Answers, punts and votes are stored in the tables at
    /// _CurrentRound, so they land in whichever round is current when they arrive.
    /// </summary>
    private void HandleMessageReceived(string eventName, JSONObject jsonObject)
    {
        switch (eventName)
        {
            case "user.sendInput":
                string messageSenderInput = jsonObject["userID"].str;
                if (Singleton<UserManager>.Instance.FindUser(messageSenderInput) == null)
                {
                    break;
                }
                // Regex.Unescape turns backslash escapes in the payload, such as \n, into real
                // characters before any upper-casing.
                string messageValueInput = Regex.Unescape(jsonObject["answer"].str);
                if (CapitalizeAnswers)
                {
                    messageValueInput = messageValueInput.ToUpperInvariant();
                }

                // A second answer from the same user is dropped, but the clink still plays.
                if (FindAnswer(messageSenderInput) == null)
                {
                    _UserInput[_CurrentRound].Add(new Answer(Singleton<UserManager>.Instance.FindUser(messageSenderInput), AnswerType.Player, messageValueInput));
                    HandlePostAnswerReceived(messageSenderInput);
                }

                Singleton<AudioManager>.Instance.PlaySound(Sounds.Event.UI.Clink, Singleton<GameManager>.Instance.ClinkClips);
                break;
            case "user.sendPunt":
                string messageSenderPunt = jsonObject["userID"].str;
                if (Singleton<UserManager>.Instance.FindUser(messageSenderPunt) == null)
                {
                    break;
                }
                // Stores a house answer under the sender if they have none yet;
                // HandlePostAnswerReceived then shows their tile and may end input.
                HandleAnswerPunted(messageSenderPunt);
                HandlePostAnswerReceived(messageSenderPunt);
                Singleton<AudioManager>.Instance.PlaySound(Sounds.Event.UI.Clink, Singleton<GameManager>.Instance.ClinkClips);
                break;
            case "user.sendVote":
                string messageSenderVote = jsonObject["userID"].str;
                string messageValue = jsonObject["vote"].str;

                // Takes at most one ballot per user per round; senders already recorded as a vote
                // or as a miss are ignored.
                if (messageSenderVote == null
                    || Singleton<UserManager>.Instance.FindUser(messageSenderVote) == null
                    || _UserVotes[_CurrentRound].ContainsKey(messageSenderVote)
                    || _UserVotesMissing[_CurrentRound].Contains(messageSenderVote))
                {
                    break;
                }

                // The vote value is an author ID from the options. An ID with no answer this round
                // is recorded as a miss, not as a vote.
                Answer answer = FindAnswer(messageValue);

                if (answer != null)
                {
                    answer.Votes += 1;
                    _UserVotes[_CurrentRound].Add(messageSenderVote, answer);
                }
                else
                {
                    _UserVotesMissing[_CurrentRound].Add(messageSenderVote);
                }

                ShowUser(messageSenderVote);

                // Ends voting early once every user has a vote or a miss; the timeout reaches the
                // same coroutine.
                if (CheckForFinalVoteReceived())
                {
                    StartCoroutine(HandleFinalVoteReceived());
                }

                Singleton<AudioManager>.Instance.PlaySound(Sounds.Event.UI.Clink, Singleton<GameManager>.Instance.ClinkClips);
                break;
            case "user.sendReaction":
                // A reaction names an answer's author ID and a Reaction enum name, and is added to
                // that author when they exist.
                string messageValueReaction = jsonObject["answer"].str;
                string messageReactionString = jsonObject["reaction"].str;

                try
                {
		            UserManager.User.Reaction messageReaction = (UserManager.User.Reaction)System.Enum.Parse(typeof(UserManager.User.Reaction), messageReactionString);
                    UserManager.User user = Singleton<UserManager>.Instance.FindUser(messageValueReaction);
                    if (user != null) { user.AddReaction(messageReaction); }
                }
                catch  (System.Exception)
                {
                    // If the client sends us some string that's not a valid reaction type, ignore it.
                }
                break;
        }
    }

    /// <summary>
    /// True when every user in UserManager has an entry this round, punts included. With no users
    /// it returns true at once.
    /// </summary>
    private bool CheckForFinalInputReceived()
    {
        int userCount = Singleton<UserManager>.Instance.Users.Count;
        for (int i = 0; i < userCount; i++)
        {
            UserManager.User userActiveDuringInput = Singleton<UserManager>.Instance.Users[i];

            if (_UserInput[_CurrentRound].Find(x => x.User == userActiveDuringInput) == null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// True when every user in UserManager has either a vote or a miss recorded this round.
    /// </summary>
    private bool CheckForFinalVoteReceived()
    {
        int userCount = Singleton<UserManager>.Instance.Users.Count;
        for (int i = 0; i < userCount; i++)
        {
            string userID = Singleton<UserManager>.Instance.Users[i].ID;
            if (!_UserVotes[_CurrentRound].ContainsKey(userID) && !_UserVotesMissing[_CurrentRound].Contains(userID))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Linear search by user ID; returns null when no tile matches.
    /// </summary>
    private UserScore FindUserScore(string userID)
    {
        return _UserScores.Find(x => x.User.ID.Equals(userID));
    }

    private void ShowUser(string userID)
    {
        UserScore userScore = FindUserScore(userID);
        StartCoroutine(userScore.ShowUser());
    }

    private void ResetUserScoreElements()
    {
        for (int i = 0; i < _UserScores.Count; i++)
        {
            _UserScores[i].HideUser(false);
        }
    }

    /// <summary>
    /// Looks up by author ID; used both to reject duplicate answers and to turn a vote value into
    /// its answer.
    /// </summary>
    private Answer FindAnswer(string userID)
    {
        return _UserInput[_CurrentRound].Find(x => x.User.ID.Equals(userID));
    }

    /// <summary>
    /// Stores a house answer under the punting user, so votes for it are credited to that user in
    /// ResolveVote.
    /// </summary>
    private void HandleAnswerPunted(string userID)
    {
        if (FindAnswer(userID) == null)
        {
            _UserInput[_CurrentRound].Add(new Answer(Singleton<UserManager>.Instance.FindUser(userID), AnswerType.Punt, RandomHouseAnswer()));
        }
    }

    private void HandlePostAnswerReceived(string userID)
    {
        ShowUser(userID);

        if (CheckForFinalInputReceived())
        {
            StartCoroutine(HandleFinalInputReceived());
        }
    }

    /// <summary>
    /// Both the last answer and the timeout can start this, so the condition is checked again. When
    /// everyone has answered or time is up, it fills the gaps, adds house answers, shuffles the
    /// list and advances the round.
    /// </summary>
    private IEnumerator HandleFinalInputReceived()
    {
        if (CheckForFinalInputReceived() || _CurrentTimeElapsed >= InputTimeLimit)
        {
            int userCount = Singleton<UserManager>.Instance.Users.Count;
            for (int i = 0; i < userCount; i++)
            {
                UserManager.User userActiveDuringInput = Singleton<UserManager>.Instance.Users[i];
                if (FindAnswer(userActiveDuringInput.ID) == null)
                {
                    // A user with no answer gets a punt, except in the final round when punting is
                    // off there. Their tile is shown either way, and users who are Active are sent
                    // to the waiting screen.
                    if (_CurrentRound + 1 < RoundCount || AllowPuntOnFinalAnswer)
                    {
                        HandleAnswerPunted(userActiveDuringInput.ID);
                    }
                    ShowUser(userActiveDuringInput.ID);

                    if (userActiveDuringInput.CurrentState == UserManager.User.State.Active)
                    {
                        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
                        json.AddField("id", userActiveDuringInput.SocketID);
                        Singleton<WebSocketsManager>.Instance.SendEvent("game.goToWaiting", json);
                    }
                }
            }

            // In a debug build with the debug override, every pool answer is added; otherwise one
            // random house answer is added when house answers are on. Each one gets a new House
            // user.
            if (Debug.isDebugBuild && Singleton<GameManager>.Instance.CurrentMode == GameManager.GameMode.Debug && Singleton<GameManager>.Instance.HouseAnswerOverride)
            {
                for (int i = 0; i < _HouseAnswers.Count; i++)
                {
                    _UserInput[_CurrentRound].Add(new Answer(new UserManager.User("HOUSE", "House"), AnswerType.House, _HouseAnswers[i]));
                }
            }
            else if (Singleton<GameManager>.Instance.HouseAnswers)
            {
                _UserInput[_CurrentRound].Add(new Answer(new UserManager.User("HOUSE", "House"), AnswerType.House, RandomHouseAnswer()));
            }
            // Sorting on one random key per entry shuffles the list, so the vote options sent
            // later no longer follow arrival order.
            System.Random randomNumberGenerator = new System.Random();
            _UserInput[_CurrentRound] = _UserInput[_CurrentRound].OrderBy(x => randomNumberGenerator.Next()).ToList();
            
            if (_TickingSound != null)
            {
                _TickingSound.Stop();
                _TickingSound = null;
            }

            // Moves to the next input round. With RoundCount 3, finishing round 2 makes it 3, so
            // it resets to 0 and voting starts at round 0 through RevealAnswers.
            _CurrentRound += 1;
            _CurrentTimeElapsed = 0;
            _TimeElapsedCheck = false;
            _ThirtySecondWarningPlayed = false;
            _FifteenSecondWarningPlayed = false;

            if (_CurrentRound >= RoundCount)
            {
                // Reset round for setting up round loop in voting...
                _CurrentRound = 0;
                ChangeState(State.RevealAnswers);

            }
            else
            {
                ChangeState(State.RevealPrompt);
            }
        }

        // A single yield lets this run as a coroutine; all the work happens on the frame it
        // starts.
        yield return null;
    }

    private IEnumerator HandleFinalVoteReceived()
    {
        // Rechecked for the same reason as input: an early finish and the timeout can both start
        // this coroutine.
        if (CheckForFinalVoteReceived() || _CurrentTimeElapsed >= VotingTimeLimit)
        {
            // Visits answers, not users. Authors of player and punt answers who are Active and
            // have neither voted nor missed get their tile shown and are sent to waiting. Users
            // with no answer this round are not visited.
            for (int i = 0; i < _UserInput[_CurrentRound].Count; i++)
            {
                Answer userInput = _UserInput[_CurrentRound][i];
                if (userInput.Type == AnswerType.Player || userInput.Type == AnswerType.Punt)
                {
                    if (!_UserVotesMissing[_CurrentRound].Contains(userInput.User.ID)
                        && userInput.User.CurrentState == UserManager.User.State.Active
                        && !_UserVotes[_CurrentRound].ContainsKey(userInput.User.ID))
                    {
                        ShowUser(userInput.User.ID);

                        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
                        json.AddField("id", userInput.User.SocketID);
                        Singleton<WebSocketsManager>.Instance.SendEvent("game.goToWaiting", json);
                    }
                }
            }

            // After the last voting round _CurrentRound resets to 0 for the results pass;
            // otherwise the next round's answers are revealed.
            _CurrentRound += 1;
            _CurrentTimeElapsed = 0;
            _TimeElapsedCheck = false;
            _ThirtySecondWarningPlayed = false;
            _FifteenSecondWarningPlayed = false;

            if (_TickingSound != null)
            {
                _TickingSound.Stop();
                _TickingSound = null;
            }

            if (_CurrentRound >= RoundCount)
            {
                _CurrentRound = 0;
                ChangeState(State.PreRevealResults);
            }
            else
            {
                ChangeState(State.RevealAnswers);
            }
        }

        yield return null;
    }

    /// <summary>
    /// Shows whole seconds left: with a 60-second limit and 12.9 seconds elapsed, it shows 48.
    /// </summary>
    private void RefreshInputTimerText()
    {
        Timer.SetTime(InputTimeLimit - (int)_CurrentTimeElapsed);
    }

    private void RefreshVotingTimerText()
    {
        Timer.SetTime(VotingTimeLimit - (int)_CurrentTimeElapsed);
    }

    /// <summary>
    /// Replaces any tile with the same user ID, appends a new one, marks it when the user is
    /// disconnected, then renumbers every tile so the indices run 0 to n-1 in list order.
    /// </summary>
    private void AddUser(UserManager.User user)
    {
        for (int i = 0; i < _UserScores.Count; i++)
        {
            if (_UserScores[i].User.ID == user.ID)
            {
                UserScore foundScore = _UserScores[i];
                foundScore.StopAllCoroutines();
                Destroy(foundScore.gameObject);
                _UserScores.Remove(foundScore);
                break;
            }
        }

        GameObject userObject = Instantiate(UserTemplate);
        userObject.transform.SetParent(UserContent, false);
        UserScore newScore = userObject.GetComponent<UserScore>();

        newScore.SetUser(user);
        newScore.HideUser(false);
        _UserScores.Add(newScore);

        if (user.CurrentState == UserManager.User.State.Disconnected)
        {
            newScore.SetDisconnected(true);
        }

        for (int i = 0; i < _UserScores.Count; i++)
        {
            _UserScores[i].SetIndex(i);
        }
    }

    /// <summary>
    /// A new user gets a tile plus whatever request the current state needs.
    /// </summary>
    private void HandleUserConnected(UserManager.User user)
    {
        AddUser(user);

        SendUserToCurrentPage(user);
    }

    /// <summary>
    /// In WaitForInput it resends the input request only if the user has no entry this round. In
    /// WaitForVoting it resends the full option list, encoded as in WaitForVoting, even if they
    /// already voted. Other states send nothing.
    /// </summary>
    private void SendUserToCurrentPage(UserManager.User user)
    {
        if (_CurrentState == State.WaitForInput)
        {
            if (_UserInput[_CurrentRound].Find(x => x.User == user) == null)
            {
                JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
                AddDisablePuntField(json);
                json.AddField("taskText", TaskDescriptionText);
                Singleton<WebSocketsManager>.Instance.SendEvent("game.requestInput", user.SocketID, json);
            }
        }
        else if (_CurrentState == State.WaitForVoting)
        {
            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
            JSONObject options = new JSONObject(JSONObject.Type.ARRAY);
            json.AddField("options", options);

            foreach (Answer userInput in _UserInput[_CurrentRound])
            {
                JSONObject optionObject = new JSONObject(JSONObject.Type.OBJECT);
                optionObject.AddField("userID", userInput.User.ID);
                string encoded = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(System.Uri.EscapeDataString(userInput.Value)));
                optionObject.AddField("text", encoded);
                options.Add(optionObject);
            }

            Singleton<WebSocketsManager>.Instance.SendEvent("game.requestVote", user.SocketID, json);
        }
    }

    private void HandleUserReconnected(UserManager.User user)
    {
        UserScore userScore = FindUserScore(user.ID);

        // Unity's Object truth test is false both for null and for a destroyed tile.
        if (userScore)
        {
            userScore.SetDisconnected(false);
        }
        else
        {
            AddUser(user);
        }

        SendUserToCurrentPage(user);
    }

    /// <summary>
    /// Removes the user's answers from every round, removes their ballots as a voter, and destroys
    /// their tile; vote counts on answers and the miss lists are left as they are.
    /// </summary>
    private void HandleUserPruned(UserManager.User user)
    {
        int length = _UserInput.Length;
        for (int i = 0; i < length; i++)
        {
            _UserInput[i].RemoveAll(x => x.User == user);
        }

        length = _UserVotes.Length;
        for (int i = 0; i < length; i++)
        {
            _UserVotes[i].Remove(user.ID);
        }

        UserScore foundScore = _UserScores.Find(x => x.User == user);
        if (foundScore != null)
        {
            foundScore.StopAllCoroutines();
            Destroy(foundScore.gameObject);
            _UserScores.Remove(foundScore);
        }
    }

    /// <summary>
    /// The tile stays and is only marked; HandleUserReconnected clears the mark.
    /// </summary>
    private void HandleUserDisconnected(UserManager.User user)
    {
        UserScore userScore = FindUserScore(user.ID);

        if (userScore)
        {
            userScore.SetDisconnected(true);
        }
    }

    /// <summary>
    /// Draws without repeats and refills from the full pool only once every entry is used, so a
    /// pool of 3 gives three distinct answers before any repeats.
    /// </summary>
    private string RandomHouseAnswer()
    {
        if (_UnusedHouseAnswers.Count == 0)
        {
            _UnusedHouseAnswers.AddRange(_HouseAnswers);
        }

        // The int overload of Random.Range excludes the upper bound, so any index from 0 to
        // Count-1 can be chosen.
        string houseAnswer = _UnusedHouseAnswers[Random.Range(0, _UnusedHouseAnswers.Count)];
        _UnusedHouseAnswers.Remove(houseAnswer);

        if (CapitalizeAnswers)
        {
            houseAnswer = houseAnswer.ToUpperInvariant();
        }

        return houseAnswer;
    }

    /// <summary>
    /// Only the last round can disable punting. With RoundCount 3 and _CurrentRound 2, 3 &gt;= 3,
    /// so disablePunt is the negation of AllowPuntOnFinalAnswer.
    /// </summary>
    private void AddDisablePuntField(JSONObject jsonObject)
    {
        if (_CurrentRound + 1 >= RoundCount)
        {
            jsonObject.AddField("disablePunt", !AllowPuntOnFinalAnswer);
        }
        else
        {
            jsonObject.AddField("disablePunt", false);
        }
    }

    /// <summary>
    /// Runs one at a time. When the room state is None, it waits for the error controller's
    /// room-disconnection flow, then resends every user their current page.
    /// </summary>
    private IEnumerator CheckForErrorsAndDisconnections()
    {
        if (_WaitingForRoomConnection)
        {
            yield break;
        }

        if (Singleton<WebSocketsManager>.Instance.CurrentRoomState == WebSocketsManager.RoomState.None)
        {
            _WaitingForRoomConnection = true;

            yield return Singleton<ErrorController>.Instance.CheckForRoomDisconnection();

            for (int i = 0; i < Singleton<UserManager>.Instance.Users.Count; i++)
            {
                SendUserToCurrentPage(Singleton<UserManager>.Instance.Users[i]);
            }

            _WaitingForRoomConnection = false;
        }
    }

    /// <summary>
    /// An open error or inactive-user popup, or an active spinner, freezes both timers in
    /// UpdateState.
    /// </summary>
    private bool ShouldGameBePaused()
    {
        return Singleton<ErrorController>.Instance.IsOpen || Singleton<InactiveUsersController>.Instance.IsOpen || Singleton<SpinnerController>.Instance.Active;
    }

    /// <summary>
    /// Only raises the flag; the next Update starts the check.
    /// </summary>
    private void HandleSocketClosed()
    {
        _SocketClosedThisFrame = true;
    }
}
