/*
 * Runs the Survey Says game mode as a set of GameController states. StartState runs one coroutine
 * per state: it plays voice-over, slides the prompt text and the answer board with DOTween, and
 * then calls ChangeState to hand off to the next state. UpdateState only watches for a tutorial
 * skip during the introduction. The content picked in Introduction is kept in _ActiveContent and
 * indexed by _CurrentRound in every later state, so Introduction has to run first. The end-of-game
 * state ranks players, sends achievement events, and reveals scores and reaction awards. It then
 * waits on _ContinueClicked, which the Continue button listener sets, before advancing to the next
 * game.
 */
using DG.Tweening;
using RenderHeads.Media.AVProVideo;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SurveySaysController : GameController
{
    #region Public Variables
    /// <summary>
    /// PromptText carries the round prompt and also the survey header line. AnswerText holds the
    /// single answer currently on the board.
    /// </summary>
    public TextMeshProUGUI PromptText;
    public TextMeshProUGUI AnswerText;
    /// <summary>
    /// Slides between the origin and PromptWindowEndTransform each time an answer is shown and then
    /// cleared.
    /// </summary>
    public RectTransform BoardWindow;

    /// <summary>
    /// These anchors give the path every prompt and tutorial card takes: it enters from the start
    /// position, rests at the center position and leaves toward the end position.
    /// </summary>
    public RectTransform PromptStartTransform;
    public RectTransform PromptCenterTransform;
    public RectTransform PromptEndTransform;
    public RectTransform PromptWindowEndTransform;

    /// <summary>
    /// Tutorial cards are shown one after another during Introduction and share a fixed 12-second
    /// budget between them.
    /// </summary>
    public RectTransform[] TutorialText;
    /// <summary>
    /// Its text is rewritten per mode so that the per-prompt seconds it shows match InputTimeLimit.
    /// </summary>
    public TextMeshProUGUI SecondTutorialText;

    [Header("Final Score")]

    public Button ContinueButton;
    public Button EndGameButton;
    /// <summary>
    /// Indexed by rank (0 is the winner), so it needs at least as many entries as there are
    /// players.
    /// </summary>
    public TextMeshProUGUI[] FinalScoreNames;
    /// <summary>
    /// The chase speed of this strip is set per rank as the final scores are revealed.
    /// </summary>
    public SurveySaysLights SurveySaysLights;

    /// <summary>
    /// Both lights are hidden when the score reveal starts and are only swung once the winner
    /// appears.
    /// </summary>
    public GameObject LeftRotatingLight;
    public GameObject RightRotatingLight;

    /// <summary>
    /// Scrolled upward after the awards. Its parent object is the one that gets activated.
    /// </summary>
    public RectTransform CreditsText;

    [Header("Reaction Awards")]

    public ReactionAwardElement DirtyBirdElement;
    public ReactionAwardElement FreeSpeechElement;
    public ReactionAwardElement LulzElement;

    public GameObject AwardsBG;

    [Header("Audio Clips")]

    public AudioClip[] SurveySaysTutorialClips;
    public AudioClip[] SurveySaysTutorialLPMClips;

    public AudioClip[] WinnerIsVO;
    public AudioClip[] YouVO;
    public AudioClip[] CongratsVO;

    public AudioClip[] SecondPromptClips;
    public AudioClip[] ThirdPromptClips;

    public AudioClip FinalScoreTimpani;
    public AudioClip FinalScoreCymbal;

    public AudioClip[] NextTimeOnClips;

    [Header("French VO Clips")]

    public AudioClip[] FrenchSurveySaysTutorialClips;
    public AudioClip[] FrenchSurveySaysTutorialLPMClips;

    public AudioClip[] FrenchWinnerIsVO;
    public AudioClip[] FrenchYouVO;
    public AudioClip[] FrenchCongratsVO;

    public AudioClip[] FrenchSecondPromptClips;
    public AudioClip[] FrenchThirdPromptClips;

    public AudioClip[] FrenchNextTimeOnClips;

    [Header("Skip Containers")]
    public GameObject KeyboardGroup;
    public GameObject XboxOneGroup;
    public GameObject PS4Group;
    public GameObject Xbox360Group;
    public GameObject WiiUGroup;
    public GameObject SwitchGroup;
    #endregion

    #region Private Variables
    /// <summary>
    /// Set once in Introduction. RevealPrompt, RevealAnswers and RevealResults read its prompts and
    /// house answers by round.
    /// </summary>
    private ContentManager.SurveySaysContent _ActiveContent;

    /// <summary>
    /// Set only by HandleContinueClicked and polled every frame at the end of EndOfGame.
    /// </summary>
    private bool _ContinueClicked;
    /// <summary>
    /// Set by UpdateState when the tutorial is skipped. The Introduction coroutine checks it after
    /// every wait so it can stop early.
    /// </summary>
    private bool _TutorialSkip;
    #endregion

    #region Properties
    /// <summary>
    /// Score amounts this mode supplies to the shared GameController logic. The punt reward is half
    /// the plain reward (1000 against 2000), while both penalties are the same -500.
    /// </summary>
    protected override int PlayerAnswerPickedScore { get { return 2000; } }
    protected override int PlayerPicksHouseScore { get { return -500; } }

    protected override int PlayerPuntedAnswerPickedScore { get { return 1000; } }
    protected override int PlayerPicksPuntScore { get { return -500; } }

    /// <summary>
    /// Answer time is 60 seconds, or 90 in LetsPlayMode, which matches the 60 and 90 shown on
    /// SecondTutorialText. Voting time is 30 seconds, or 45 in LetsPlayMode.
    /// </summary>
    protected override int InputTimeLimit { get { return 60 + (Singleton<GameManager>.Instance.LetsPlayMode ? 30 : 0); } }
    protected override int VotingTimeLimit { get { return 30 + (Singleton<GameManager>.Instance.LetsPlayMode ? 15 : 0); } }
    
    /// <summary>
    /// Rounds 0 to 2 index Prompts and the house answer lists, and RevealPrompt special-cases
    /// rounds 1 and 2.
    /// </summary>
    protected override int RoundCount { get { return 3; } }

    protected override bool AllowPuntOnFinalAnswer { get { return true; } }
    protected override bool WaitForFirstUserBeforeStartingTimer { get { return false; } }

    protected override string TaskDescriptionText { get { return "Write your answer!"; } }
    protected override bool CapitalizeAnswers { get { return false; } }

    protected override string WaitingMessage { get { return "IT'S THE FINAL ROUND, GET READY!"; } }

    /// <summary>
    /// These are read again on every access, so moving the anchor objects changes the slide path
    /// without touching any code.
    /// </summary>
    private Vector2 PromptCenterPosition { get { return PromptCenterTransform.localPosition; } }
    private Vector2 PromptStartPosition { get { return PromptStartTransform.localPosition; } }
    private Vector2 PromptEndPosition { get { return PromptEndTransform.localPosition; } }
    private Vector2 PromptWindowPosition { get { return PromptWindowEndTransform.localPosition; } }
    #endregion

    #region Listeners
    /// <summary>
    /// Only raises the flag. EndOfGame notices it on its next frame and then does the cleanup and
    /// advances the game.
    /// </summary>
    public void HandleContinueClicked()
    {
        _ContinueClicked = true;
    }

    public void HandleEndGameClicked()
    {
        // The coroutine is started on GameManager, so its lifetime is tied to that object rather
        // than to this controller.
        Singleton<GameManager>.Instance.StartCoroutine(Singleton<GameManager>.Instance.BackToLobby());
    }
    #endregion

    #region State Functions
    protected override IEnumerator StartState(State state)
    {
        // The base behaviour runs to completion before any state-specific step. This override does
        // nothing extra for states not listed in the switch.
        yield return base.StartState(state);

        switch (state)
        {
            // Player hit play on title screen
            case State.Introduction:
                RichPresenceManager.SetRichPresence("UYW_RP_SurveySays");
                // Shows the skip prompt that matches the player's last-used controller.
                // RevealPrompt hides it again.
                ShowSkipButton();

                // One content set is chosen for the whole game. Prompts and house answers for all
                // three rounds come from it.
                _ActiveContent = Singleton<ContentManager>.Instance.FindRandomContent(ContentManager.GameType.SurveySays) as ContentManager.SurveySaysContent;

                // Parks the prompt at the start of its path so it is out of view until the first
                // ShowText.
                PromptText.rectTransform.anchoredPosition = PromptStartPosition;

                // Holds the voice-over and tutorial back until the loading screen has gone.
                while (Singleton<LoadingScreen>.Instance.IsShowing)
                {
                    yield return null;
                }

                if (Singleton<GameManager>.Instance.LetsPlayMode)
                {
                    // In LetsPlayMode both the clip set and the card text change, and the card
                    // says 90 seconds to match the longer InputTimeLimit.
                    Singleton<AudioManager>.Instance.PlayVoiceOver("44.X", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchSurveySaysTutorialLPMClips : SurveySaysTutorialLPMClips);
                    SecondTutorialText.text = "¡3 ENUNCIADOS!\n\n¡90 SEGUNDOS CADA UNO!\n\n¡SÉ GRACIOSO!";
                }
                else
                {
                    Singleton<AudioManager>.Instance.PlayVoiceOver("13.X", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchSurveySaysTutorialClips : SurveySaysTutorialClips);
                    SecondTutorialText.text = "¡3 ENUNCIADOS!\n\n¡60 SEGUNDOS CADA UNO!\n\n¡SÉ GRACIOSO!";
                }

                // Each card gets 12 / N seconds in total. With 4 cards it slides in over 0.75 s,
                // rests until 2.25 s, then slides out over 0.75 s, for 3 s per card and 12 s
                // overall.
                for (int i = 0; i < TutorialText.Length; i++)
                {
                    // UpdateState may already have hidden the cards and changed state, so each
                    // check after a wait ends this coroutine instead of continuing the animation.
                    if (_TutorialSkip)
                    {
                        for (var j = 0; j < TutorialText.Length; j++)
                        {
                            TutorialText[j].gameObject.SetActive(false);
                        }

                        yield break;
                    }

                    TutorialText[i].gameObject.SetActive(true);
                    TutorialText[i].anchoredPosition = PromptStartPosition;

                    TutorialText[i].DOAnchorPos(PromptCenterPosition, 0.75f);
                    // The wait starts together with the 0.75 s slide, so subtracting 0.75 leaves
                    // 12 / N - 1.5 s of resting time at the center.
                    yield return Yielders.Seconds(12f / TutorialText.Length - 0.75f);

                    if (_TutorialSkip)
                    {
                        for (var j = 0; j < TutorialText.Length; j++)
                        {
                            TutorialText[j].gameObject.SetActive(false);
                        }

                        yield break;
                    }

                    // Slides the card out along the same path, and the next line waits for the
                    // whole slide.
                    TutorialText[i].DOAnchorPos(PromptEndPosition, 0.75f);
                    yield return Yielders.Seconds(0.75f);

                    if (_TutorialSkip)
                    {
                        for (var j = 0; j < TutorialText.Length; j++)
                        {
                            TutorialText[j].gameObject.SetActive(false);
                        }

                        yield break;
                    }

                    // The card is hidden before the next one starts, so only one card is visible
                    // at a time.
                    TutorialText[i].gameObject.SetActive(false);
                }

                yield return Yielders.Seconds(1); // Allow SURVYEY SAYS VO to finish acting
                // After a skip the state has already moved to RevealPrompt, so changing state here
                // would enter it a second time.
                if (_TutorialSkip)
                {
                    yield break;
                }

                ChangeState(State.RevealPrompt);
                break;

            // Reveal the prompt
            case State.RevealPrompt:
                // The skip prompt only applies to the tutorial, and skipping also lands in this
                // state.
                HideSkipButton();

                // HOUSE ANSWERS HAVE TO BE SET HERE BECAUSE PLAYERS MIGHT PUNT, WHICH CHANGES THE ANSWERS
                if (Singleton<GameManager>.Instance.FamilyMode)
                {
                    // Family mode draws on its own house answer list. In both modes the list is
                    // picked by the current round.
                    SetHouseAnswers(_ActiveContent.AllFamilyModeHouseAnswers[_CurrentRound]);
                }
                else
                {
                    SetHouseAnswers(_ActiveContent.AllHouseAnswers[_CurrentRound]);
                }

                // HIDE THE OLD PROMPT
                if (_CurrentRound > 0)
                {
                    // From round 1 on, the previous round's prompt slides out before the new one
                    // comes in.
                    yield return HideText(PromptText, PromptEndPosition);
                }

                // SET THE NEW PROMPT
                if (_CurrentRound == 1)
                {
                    // Rounds 1 and 2 wait for their announcement voice-over before the prompt
                    // appears. Round 0 goes straight to the prompt.
                    yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait("37.1", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchSecondPromptClips : SecondPromptClips);
                }
                else if(_CurrentRound == 2)
                {
                    yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait("38.1", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchThirdPromptClips : ThirdPromptClips);
                }

                // A hold of 1 means the prompt arrives after 0.75 s and input begins 1.75 s after
                // the call.
                yield return ShowText(PromptText, _ActiveContent.Prompts[_CurrentRound], PromptStartPosition, PromptCenterPosition, 1);
                ChangeState(State.InputCheck);
                break;

            // Reveal the user answers
            case State.RevealAnswers:
                // The reveal voice-over finishes in full before the music starts and the prompt
                // moves.
                yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait("12.X", Singleton<GameManager>.Instance.GetAnswerRevealClips());

                Singleton<AudioManager>.Instance.PlayMusic("SS_Theme", 0.4f);

                // HIDE CURRENT PROMPT
                yield return HideText(PromptText, PromptEndPosition);

                // DISPLAY 'BASED ON OUR SURVEY'
                yield return ShowText(PromptText, "SEGÚN LA ENCUESTA...", PromptStartPosition, PromptCenterPosition, 0.5f);

                // HIDE 'BASED ON OUR SURVEY'
                yield return HideText(PromptText, PromptEndPosition);

                // DISPLAY PROMPT 
                yield return ShowText(PromptText, _ActiveContent.Prompts[_CurrentRound], PromptStartPosition, PromptCenterPosition, 1);

                // Loops over an array copy, so the loop is unaffected if the round's input
                // collection changes while the coroutine is paused in ResolveInput.
                foreach (var answer in _UserInput[_CurrentRound].ToArray())
                {
                    // For each answer: fill the board, slide it in over 0.5 s, hold it for 4 s,
                    // let the base resolve it, then slide it back and pause 1 s. That is about 6 s
                    // per answer plus whatever ResolveInput takes.
                    AnswerText.text = answer.Value;

                    yield return MoveWindow(BoardWindow, PromptWindowPosition);
                    yield return Yielders.Seconds(4);

                    yield return ResolveInput(answer.User.ID);

                    // Puts the prompt text back before the board slides away, so each answer
                    // starts from the prompt.
                    PromptText.text = _ActiveContent.Prompts[_CurrentRound];

                    yield return MoveWindow(BoardWindow, new Vector3(0, 0, 0));
                    yield return Yielders.Seconds(1);
                }

                ChangeState(State.VotingCheck);
                break;
            
            // Reveal voting results
            case State.RevealResults:
                // The vote order is computed once, before any animation, and the loop below
                // follows it.
                var orderedAnswers = CalculateVoteOrderedInput();

                // HIDE CURRENT PROMPT
                yield return HideText(PromptText, PromptEndPosition);

                // Only round 0 plays the theme, the survey header and the vote-reveal voice-over.
                // Later rounds go straight to the prompt.
                if (_CurrentRound == 0)
                {
                    Singleton<AudioManager>.Instance.PlayMusic("SS_Theme", 0.4f);

                    // DISPLAY 'BASED ON OUR SURVEY'
                    yield return ShowText(PromptText, "SEGÚN LA ENCUESTA...", PromptStartPosition, PromptCenterPosition, 0.5f);

                    // VOICE-OVER ANNOUNCEMENT OF VOTING WINNER

                    yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait("36.X", Singleton<GameManager>.Instance.GetVoteRevealVO());

                    // HIDE 'BASED ON OUR SURVEY'
                    yield return HideText(PromptText, PromptEndPosition);
                }

                // DISPLAY PROMPT
                yield return ShowText(PromptText, _ActiveContent.Prompts[_CurrentRound], PromptStartPosition, PromptCenterPosition, 1);

                // Same board cycle as RevealAnswers, but each answer is held for 0.5 s instead of
                // 4 s before ResolveVote.
                foreach (var answer in orderedAnswers)
                {
                    AnswerText.text = answer.Value;

                    yield return MoveWindow(BoardWindow, PromptWindowPosition);
                    yield return Yielders.Seconds(0.5f);

                    yield return ResolveVote(answer.User.ID);

                    // The prompt line is emptied after each resolved vote, so from the second
                    // answer on the board shows without the prompt text.
                    PromptText.text = "";

                    yield return MoveWindow(BoardWindow, new Vector3(0, 0, 0));
                    yield return Yielders.Seconds(1);
                }

                ChangeState(State.PostResults);
                break;

            // REVEAL FINAL SCORE
            case State.EndOfGame:
                Singleton<AudioManager>.Instance.PlayMusic("BM_Theme");

                RichPresenceManager.SetRichPresence("UYW_RP_FinalScore");

                // POOL USERS
                var sortedUsers = new List<UserManager.User>();
                // Sorting a copy leaves the order of UserManager.Users unchanged.
                sortedUsers.AddRange(Singleton<UserManager>.Instance.Users);

                // SORT USERS
                sortedUsers.Sort((a, b) => b.Score.CompareTo(a.Score));

                // CREATE USER SCORES
                var userScores = new List<UserScore>();
                // sortedUsers is now in descending score order, and List.Sort is not stable, so
                // tied players can come out in either order. Index i is therefore the rank, with 0
                // as the winner, and SetIndex, FinalScoreNames and the light speeds all key off
                // it.
                for (int i = 0; i < sortedUsers.Count; i++)
                {
                    var userGO = Instantiate(UserTemplate);
                    // Passing false parents the new row without keeping its world position, so it
                    // takes the parent's layout.
                    userGO.transform.SetParent(TotalScoreUserContent, false);

                    var userScore = userGO.GetComponent<UserScore>();
                    userScore.SetUser(sortedUsers[i]);
                    userScore.SetIndex(i);
                    userScore.HideUser(false);

                    userScores.Add(userScore);
                }

                // The session event is sent every game, and family mode sends an extra one.
                Singleton<AchievementManager>.Instance.SendEvent("SESSION_PLAYED", null);

                if (Singleton<GameManager>.Instance.FamilyMode)
                {
                    Singleton<AchievementManager>.Instance.SendEvent("FAMILY_SESSION_PLAYED", null);
                }

                // Sent once per qualifying player, so several players can trigger the same event
                // in one game.
                for (int i = 0; i < Singleton<UserManager>.Instance.Users.Count; ++i)
                {
                    var score = Singleton<UserManager>.Instance.Users[i].Score;

                    if (score < 0)
                    {
                        Singleton<AchievementManager>.Instance.SendEvent("NEGATIVE_SESSION_SCORE", null);
                    }
                    else
                    {
                        // The thresholds add up: a score of 50000 sends both bronze and silver but
                        // not gold. A negative score sends only the negative event.
                        if (score >= 30000)
                        {
                            Singleton<AchievementManager>.Instance.SendEvent("BRONZE_POINT_TOTAL_REACHED", null);
                        }

                        if (score >= 45000)
                        {
                            Singleton<AchievementManager>.Instance.SendEvent("SILVER_POINT_TOTAL_REACHED", null);
                        }

                        if (score >= 60000)
                        {
                            Singleton<AchievementManager>.Instance.SendEvent("GOLD_POINT_TOTAL_REACHED", null);
                        }
                    }
                }

                // SHOW FINAL SCORE 
                ContinueButton.interactable = false;

                // MOVE TOTAL SCORE CONTAINER INTO POSITION
                TotalScoreContainer.SetActive(true);

                // The handle is kept so the timpani can be cut off just before the winner is
                // announced.
                var timpani = Singleton<AudioManager>.Instance.PlaySound(FinalScoreTimpani);

                LeftRotatingLight.SetActive(false);
                RightRotatingLight.SetActive(false);

                // Reveals players from last place upward, so the winner is shown last.
                for (int i = userScores.Count - 1; i >= 0; --i)
                {
                    // The winner voice-over is waited on in full. The "you" clip 0.25 s later is
                    // not waited on, so it plays over the name typing.
                    if (i == 0)
                    {
                        // STOP THE TIMPANI FROM COMING IN
                        timpani.Stop();

                        // SHOW WINNER VO
                        yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait("20.1", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchWinnerIsVO : WinnerIsVO);
                        yield return Yielders.Seconds(0.25f);
                        Singleton<AudioManager>.Instance.PlayVoiceOver("20.2", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchYouVO : YouVO);
                    }

                    var userScore = userScores[i];
                    var finalScoreName = FinalScoreNames[i];
                    // Typewriter effect: one more character becomes visible every 0.1 s, so a
                    // 12-character name takes 1.2 s.
                    finalScoreName.maxVisibleCharacters = 0;
                    finalScoreName.SetText(userScores[i].User.Name);

                    var counter = finalScoreName.GetTextInfo(userScores[i].User.Name).characterCount;
                    while (counter > 0)
                    {
                        finalScoreName.maxVisibleCharacters++;
                        counter--;

                        yield return Yielders.Seconds(0.1f);
                    }

                    // SV_Lights_FinalScore
                    switch (i)
                    {
                        // The chase gets faster toward the top: 0.025 s per step for third place,
                        // 0.01 s for second, 0.001 s for the winner. Other ranks leave the last
                        // setting running.
                        case 0:
                            SurveySaysLights.SetLights(0.001f);
                            LeftRotatingLight.transform.localRotation = Quaternion.Euler(0, 0, 20);
                            RightRotatingLight.transform.localRotation = Quaternion.Euler(0, 0, -20);
                            LeftRotatingLight.SetActive(true);
                            RightRotatingLight.SetActive(true);
                            // Loops of -1 repeat forever. The two lights swing between +20 and -20
                            // degrees with periods of 3 s and 2.25 s, so they drift out of step.
                            LeftRotatingLight.transform.DORotate(new Vector3(0, 0, -20), 3).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
                            RightRotatingLight.transform.DORotate(new Vector3(0, 0, 20), 2.25f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
                            Singleton<AudioManager>.Instance.PlaySound(FinalScoreCymbal);
                            break;
                        case 1:
                            SurveySaysLights.SetLights(0.01f);
                            break;
                        case 2:
                            SurveySaysLights.SetLights(0.025f);
                            break;
                    }

                    // Each row finishes appearing before the next rank starts.
                    yield return userScore.ShowUser();
                }

                // The award section is skipped entirely when no player received any reactions.
                int numberOfReactions = 0;
                for(int i = 0; i < Singleton<UserManager>.Instance.Users.Count; ++i)
                {
                    numberOfReactions += Singleton<UserManager>.Instance.Users[i].TotalReactions;
                }

                if (numberOfReactions > 0)
                {
                    // Seeded with the three reaction types, where null means no leader has been
                    // found yet.
                    Dictionary<UserManager.User.Reaction, UserManager.User> highestReactions = new Dictionary<UserManager.User.Reaction, UserManager.User>();
                    // Every player who is ever stored as a leader gets an entry starting at 0.
                    // That makes the later lookups by award winner safe, and the value counts the
                    // awards already shown for that player.
                    Dictionary<UserManager.User, int> numberOfReactionsPerUser = new Dictionary<UserManager.User, int>();

                    highestReactions.Add(UserManager.User.Reaction.Lol, null);
                    highestReactions.Add(UserManager.User.Reaction.Eww, null);
                    highestReactions.Add(UserManager.User.Reaction.Offensive, null);

                    for (int i = 0; i < Singleton<UserManager>.Instance.Users.Count; ++i)
                    {
                        var currentUser = Singleton<UserManager>.Instance.Users[i];

                        foreach(var currentReaction in currentUser.Reactions)
                        {
                            if (highestReactions[currentReaction.Key] != null)
                            {
                                // The comparison is strict, so on a tie the player earlier in
                                // Users keeps the award.
                                if (highestReactions[currentReaction.Key].Reactions[currentReaction.Key] < currentReaction.Value)
                                {
                                    highestReactions[currentReaction.Key] = currentUser;

                                    if(!numberOfReactionsPerUser.ContainsKey(currentUser))
                                    {
                                        numberOfReactionsPerUser.Add(currentUser, 0);
                                    }
                                }
                            }
                            else
                            {
                                // The first player seen for a reaction type becomes its leader
                                // even with a count of 0, which is why each award below also
                                // checks for a count above 0.
                                highestReactions[currentReaction.Key] = currentUser;

                                if (!numberOfReactionsPerUser.ContainsKey(currentUser))
                                {
                                    numberOfReactionsPerUser.Add(currentUser, 0);
                                }
                            }
                        }
                    }

                    // Only the first award shown gets true, so only that one is told it is first.
                    bool bFirst = true;
                    ReactionAwardElement currentAward = null;
                    
                    UserManager.User goldenJoker = highestReactions[UserManager.User.Reaction.Lol];
                    if(goldenJoker != null && goldenJoker.Reactions[UserManager.User.Reaction.Lol] > 0)
                    { 
                        AwardsBG.SetActive(true);
                        currentAward = LulzElement;
                        currentAward.gameObject.SetActive(true);
                        // x starts at -488 and moves 75 further left for each award the player
                        // already has (-488, -563, -638). y is the name row at the player's rank,
                        // found through their index in userScores.
                        yield return currentAward.ShowReaction(UserManager.User.Reaction.Lol, new Vector3(-488 + (-75) * numberOfReactionsPerUser[goldenJoker], FinalScoreNames[userScores.IndexOf(userScores.Find(x=>x.User == goldenJoker))].GetComponent<RectTransform>().anchoredPosition.y), bFirst);
                        bFirst = false;
                        yield return Yielders.Seconds(0.5f);

                        // Counting the award means a second award for the same player sits further
                        // left instead of on top of the first.
                        numberOfReactionsPerUser[goldenJoker]++;
                        Singleton<AchievementManager>.Instance.SendEvent("LOL_AWARD_RECEIVED", null);
                    }

                    UserManager.User dirtyBird = highestReactions[UserManager.User.Reaction.Eww];
                    if (dirtyBird != null && dirtyBird.Reactions[UserManager.User.Reaction.Eww] > 0)
                    {
                        AwardsBG.SetActive(true);
                        currentAward = DirtyBirdElement;
                        currentAward.gameObject.SetActive(true);
                        // Same steps for the Eww award, which reuses the shared left-shift count.
                        yield return currentAward.ShowReaction(UserManager.User.Reaction.Eww, new Vector2(-488 + (-75) * numberOfReactionsPerUser[dirtyBird], FinalScoreNames[userScores.IndexOf(userScores.Find(x => x.User == dirtyBird))].GetComponent<RectTransform>().anchoredPosition.y), bFirst);
                        bFirst = false;
                        yield return Yielders.Seconds(0.5f);

                        numberOfReactionsPerUser[dirtyBird]++;
                        Singleton<AchievementManager>.Instance.SendEvent("EWW_AWARD_RECEIVED", null);
                    }

                    UserManager.User freeSpeech = highestReactions[UserManager.User.Reaction.Offensive];
                    if (freeSpeech != null && freeSpeech.Reactions[UserManager.User.Reaction.Offensive] > 0)
                    {
                        AwardsBG.SetActive(true);
                        currentAward = FreeSpeechElement;
                        currentAward.gameObject.SetActive(true);
                        // Same steps for the Offensive award. It is shown last, so its offset
                        // counts any Lol and Eww awards the same player already received.
                        yield return currentAward.ShowReaction(UserManager.User.Reaction.Offensive, new Vector3(-488 + (-75) * numberOfReactionsPerUser[freeSpeech], FinalScoreNames[userScores.IndexOf(userScores.Find(x => x.User == freeSpeech))].GetComponent<RectTransform>().anchoredPosition.y), bFirst);
                        bFirst = false;
                        yield return Yielders.Seconds(0.5f);

                        numberOfReactionsPerUser[freeSpeech]++;
                        Singleton<AchievementManager>.Instance.SendEvent("OFFENSIVE_AWARD_RECEIVED", null);
                    }

                    // The background is hidden once after all the awards, whether one or three
                    // were shown.
                    AwardsBG.SetActive(false);
                }

                // PLAY CONGRATS VO
                yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait("20.3", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchCongratsVO : CongratsVO);

                // SHOW BUTTONS

                ContinueButton.gameObject.SetActive(true);
                EndGameButton.gameObject.SetActive(true);

                // The button was kept non-interactable during the reveal. It is enabled and
                // selected now so a controller can press it right away.
                ContinueButton.interactable = true;
                ContinueButton.Select();

                // SHOW CREDITS

                CreditsText.transform.parent.gameObject.SetActive(true);

                // The credits scroll to anchored y 8658 over 30 s without being waited on, so
                // Continue works while they are still moving.
                CreditsText.DOAnchorPosY(8658, 30);

                // PLAY NEXT TIME ON VO, COORESPONDING TO THE NEXT GAME THAT'S ABOUT TO HAPPEN
                Singleton<AudioManager>.Instance.PlayVoiceOver("21.X", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchNextTimeOnClips : NextTimeOnClips);

                // Polled once per frame until HandleContinueClicked runs.
                while (!_ContinueClicked)
                {
                    yield return null;
                }

                Singleton<UserManager>.Instance.ClearPrunedUsers();
                // Pruned users are cleared and party mode is reset before the next game starts.
                Singleton<GameManager>.Instance.ResetPartyModeGame();

                Singleton<LoadingScreen>.Instance.TVStatic.SetActive(true);
                Singleton<AudioManager>.Instance.PlaySound("TVStatic");
                // The TV static covers the screen for 0.34 s before the game advances.
                yield return Yielders.Seconds(0.34f);
                Singleton<LoadingScreen>.Instance.TVStatic.SetActive(false);
                Singleton<GameManager>.Instance.AdvanceGame();
                break;
        }
    }
    #endregion

    #region Update State Functions
    /// <summary>
    /// Runs the base update first, then adds the tutorial skip, which only applies during
    /// Introduction.
    /// </summary>
    protected override void UpdateState(State state)
    {
        base.UpdateState(state);

        if (state == State.Introduction)
        {
            // A submit press during the tutorial raises the skip flag, kills the card slides,
            // hides the cards, stops the voice-over and jumps to RevealPrompt.
            if (_PlayerController.GetButtonDown("UISubmit"))
            {
                _TutorialSkip = true;

                for (int i = 0; i < TutorialText.Length; i++)
                {
                    // Stops any slide still running on the card so the hidden card does not keep
                    // animating.
                    TutorialText[i].DOKill();
                    TutorialText[i].gameObject.SetActive(false);
                }

                // Stopping the voice-over source directly cuts off the tutorial clip.
                Singleton<AudioManager>.Instance.VOAudioSource.Stop();

                // The Introduction coroutine sees _TutorialSkip at its next check and ends without
                // changing state itself.
                ChangeState(State.RevealPrompt);
            }
        }
    }
    #endregion

    #region Coroutines
    /// <summary>
    /// Sets the text and snaps it to startPosition, then slides it to endPosition over 0.75 s. The
    /// wait is hold + 0.75, so waitDuration counts from arrival: a hold of 0.5 makes the call take
    /// 1.25 s.
    /// </summary>
    private IEnumerator ShowText(TextMeshProUGUI textMesh, string textValue, Vector3 startPosition, Vector3 endPosition, float waitDuration)
    {
        textMesh.text = textValue;
        textMesh.rectTransform.anchoredPosition = startPosition;

        textMesh.rectTransform.DOAnchorPos(endPosition, 0.75f);
        yield return Yielders.Seconds(waitDuration + 0.75f);
    }

    /// <summary>
    /// Only moves the text off; its content stays until the next ShowText or direct assignment.
    /// </summary>
    private IEnumerator HideText(TextMeshProUGUI textMesh, Vector3 endPosition)
    {
        textMesh.rectTransform.DOAnchorPos(endPosition, 0.75f);

        yield return Yielders.Seconds(0.75f);
    }

    /// <summary>
    /// Tweens the anchored position over 0.5 s and waits exactly that long, so the caller resumes
    /// as the slide ends.
    /// </summary>
    private IEnumerator MoveWindow(RectTransform trans, Vector3 endPosition)
    {
        trans.DOAnchorPos(endPosition, 0.5f);
        yield return Yielders.Seconds(0.5f);
    }
    #endregion

    #region Skip Helpers
    void ShowSkipButton()
    {
        // With no last active controller it falls back to the first joystick, or to the keyboard
        // if no joystick is connected.
        Controller lastActiveController = _PlayerController.controllers.GetLastActiveController();
        if (lastActiveController == null)
        {
            if (_PlayerController.controllers.joystickCount > 0)
            {
                lastActiveController = _PlayerController.controllers.Joysticks[0];
            }
            else
            {
                lastActiveController = _PlayerController.controllers.Keyboard;
            }
        }

        ControllerType controllerType = lastActiveController.type;
        switch (controllerType)
        {
            case ControllerType.Keyboard:
                KeyboardGroup.SetActive(true);
                break;
            case ControllerType.Joystick:
                // Matches on the lowercased hardware name. Names containing "xbox" or "xinput" get
                // the Xbox 360 prompt, and names containing "playstation" or "ps4" get the PS4
                // prompt.
                string hardwareString = ((Joystick)lastActiveController).hardwareName.ToLower();
                if(hardwareString.Contains("xbox") || hardwareString.Contains("xinput"))
                {
                    Xbox360Group.SetActive(true);
                }
                else if(hardwareString.Contains("playstation") || hardwareString.Contains("ps4"))
                {
                    PS4Group.SetActive(true);
                }
                else // Default to Xbox
                {
                    Xbox360Group.SetActive(true);
                }
                break;
        }
    }
    /// <summary>
    /// Turns off all six groups, including the three ShowSkipButton never turns on, whichever one
    /// was shown.
    /// </summary>
    void HideSkipButton()
    {
        XboxOneGroup.SetActive(false);
        Xbox360Group.SetActive(false);
        KeyboardGroup.SetActive(false);
        PS4Group.SetActive(false);
        WiiUGroup.SetActive(false);
        SwitchGroup.SetActive(false);
    }
    #endregion
}
