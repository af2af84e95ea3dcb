/*
 * Runs the lobby screen: a timed intro sequence, the party-mode menu, and the live list of
 * connected users. Start subscribes to the socket and user-manager events, then fades in and waits
 * for a submit press. If needed it connects the socket, then plays the camera intro before
 * unlocking the menu. The event handlers keep one badge per user ID in _UserBadges and recompute
 * whether Play can be pressed. Entering party mode starts two looping coroutines, tips and
 * impatient voice-over, which leaving party mode must stop. Play switches to a start request that
 * disables the pause menu and ends the voice-over loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene-level singleton whose inspector fields link it to the menu, per-platform prompt groups and
/// localized clips; OnWillBeDestroyed detaches its event handlers.
/// </summary>
public class LobbyController : Singleton<LobbyController> {

	public Camera MainCamera;
	public GameObject UserTemplate;
	public RectTransform UserContent;
	public TMPro.TextMeshProUGUI RoomCodeText, TipText;
	
	public GameObject TitleContainer;
	public GameObject MenuContainer;
	public GameObject GameModesContainer;
	public GameObject UsersContainer;
	public TMPro.TextMeshProUGUI NoUsersText;
	public AreYouNewController AreYouNewController;
	public GameObject LogoZoomedOut;
	public GameObject LogoZoomedIn;

	public Image WhiteFader;

	public GameObject GeneratingRoomCodeText;
	public GraphicRaycaster Raycaster;
	
	[Header("Buttons")]
	public Button PlayButton;
	public Button QuitButton;

	public GameObject PartyModeButton;
	
	[Header("Animations")]
	public FadeSprite DancerFadeAnim;
	public Animation CameraAnim;
	public Animation MainMenuAnim;
	public Animation ConsoleRotate;

	[Header("Audio Clips")]
	public AudioClip[] LobbyAudioClips;
	public AudioClip[] UseYourWordsIntroClips;
	public AudioClip[] ImpatientVO;

	[Header("French Audio Clips")]
	public AudioClip[] FrenchLobbyAudioClips;
	public AudioClip[] FrenchUseYourWordsIntroClips;
	public AudioClip[] FrenchImpatientVO;

	[Header("Xbox One")]
	public GameObject XboxOneGroup;
	public GameObject XboxOneAButton;
	public GameObject XboxOneMenuButton;
	public GameObject XboxOneSwitchProfile;
	public TMPro.TextMeshProUGUI XboxOneUserName;
	
	[Header("WiiU")]
	public GameObject WiiUGroup;
	public GameObject WiiUMenuButton;
	public GameObject WiiUAButton;
	public GameObject WiiUControlInfo;
 
	[Header("Switch")]
	public GameObject SwitchGroup;
	public GameObject SwitchMenuButton;
	public GameObject SwitchAButton;
	public GameObject SwitchControlInfo;
 
	[Header("PS4")]
	public GameObject PS4Group;
	public GameObject PS4MenuButton;
	public GameObject PS4XButton;

	[Header("Computer")]
	public GameObject KeyboardGroup;
	public GameObject KeyboardMenuButton;
 	public GameObject KeyboardEnterButton;
 
	public GameObject Xbox360Group;
	public GameObject Xbox360MenuButton;
	public GameObject Xbox360AButton;

	/// <summary>
	/// One badge per user ID, in display order; each badge's SetIndex is its position in this list.
	/// </summary>
	private List<UserScore> _UserBadges = new List<UserScore>();

	/// <summary>
	/// Mirrors NavigationHelper.CurrentHelper; passed to the pause and settings popups so they know
	/// which navigation context to return to.
	/// </summary>
	public NavigationHelper CurrentNavHelper {
		get {
			return _CurrentNavHelper;
		}
	}
	private NavigationHelper _CurrentNavHelper;
	
	/// <summary>
	/// Set by HandleSocketClosed and consumed in Update, so the disconnection check starts from the
	/// frame loop.
	/// </summary>
	private bool _SocketClosedThisFrame;
	/// <summary>
	/// Set once Play is pressed; blocks the pause menu and ends the ImpatientVoiceOver loop at its
	/// next check.
	/// </summary>
	private bool _GameStartRequest;
	/// <summary>
	/// Stays false until Start has finished the intro, so Pause is ignored during it.
	/// </summary>
	private bool _CanUseMenu;

	/// <summary>
	/// Both enumerators are kept so they can be stopped later; HandlePartyModeClick sets them and
	/// HandleQuitClick stops them.
	/// </summary>
	private IEnumerator _ImpatientVOCoroutine;
	private IEnumerator _TipsCoroutine;

	private Player _PlayerController;

	/// <summary>
	/// Pool for PlayTipsEffect, which shows each entry once per round in random order.
	/// </summary>
	private string[] _Tips = {"Si quieren participar más de 6 personas, ¡activa el “Modo espectador” en el menú de ajustes!", 
							 "Para desactivar nuestros contenidos más provocadores, ¡activa el “Modo familiar” en el menú de ajustes!", 
							 "¡Activa el “Modo a jugar” en el menú de ajustes para un tiempo ampliado y música respetuosa con los derechos de autor!",
							 "Puedes echar del juego a los jugadores desconectados en el menú de opciones.",
							 "Puedes desactivar Nuestras respuestas en el menú de ajustes (pero los jugadores pueden seguir usando señuelos)"};

	/// <summary>
	/// Subscribes before replaying existing users, so a user who connects while this runs still
	/// gets a badge through the event.
	/// </summary>
	private IEnumerator Start() {

		_UserBadges.Clear();
		_PlayerController = Rewired.ReInput.players.GetPlayer(0);
		
		Raycaster.enabled = true;

		 
		Singleton<WebSocketsManager>.Instance.OnRoomJoined += HandleRoomCreated;
		Singleton<WebSocketsManager>.Instance.OnSocketClosed += HandleSocketClosed;

		Singleton<UserManager>.Instance.OnUserConnected += HandleUserConnected;
		Singleton<UserManager>.Instance.OnUserDisconnected += HandleUserDisconnected;
		Singleton<UserManager>.Instance.OnUserReconnected += HandleUserReconnected;
		Singleton<UserManager>.Instance.OnUserPruned += HandleUserPruned;

		// Users who joined before this lobby loaded raised no event here, so each gets a badge
		// now.
		for(int i = 0; i < Singleton<UserManager>.Instance.Users.Count; i++) {
			HandleUserConnected( Singleton<UserManager>.Instance.Users[i]);
		}


		if(!String.IsNullOrEmpty(Singleton<WebSocketsManager>.Instance.RoomCode)) {
			HandleRoomCreated(Singleton<WebSocketsManager>.Instance.RoomCode);
		}
		else {
			RoomCodeText.text = "generando sala...";
		}

		TogglePlayButton(false);
		
		TitleContainer.SetActive(true);
		MenuContainer.SetActive(false);

		yield return Yielders.Seconds(0.5f);
		
		WhiteFader.DOFade(0, 2);
		
		yield return Yielders.Seconds(2);

		WhiteFader.gameObject.SetActive(false);

		DancerFadeAnim.GetComponent<SpriteRenderer>().color = new Color(1,1,1, 0);
		DancerFadeAnim.GetComponent<SpriteRenderer>().DOFade(1, 1.25f);
		
		yield return Yielders.Seconds(1.25f);

		// Picks the device for the on-screen prompts: last active controller, else the first
		// joystick, else the keyboard.
		var controller = _PlayerController.controllers.GetLastActiveController();
		if(controller == null) {
			if(_PlayerController.controllers.joystickCount > 0) {
				controller = _PlayerController.controllers.Joysticks[0];
			}
			else {
				controller = _PlayerController.controllers.Keyboard;
			}
		}
        // Joysticks whose name contains neither an Xbox/XInput nor a PlayStation/PS4 marker get
        // the Xbox 360 prompts.
        switch (controller.type) {
            case ControllerType.Keyboard:
            default:
	            KeyboardGroup.SetActive(true);
                break;
            case ControllerType.Joystick:
                var joystick = (Joystick)controller;
                var joystickName = joystick.hardwareName.ToLower();
                if(joystickName.Contains("xbox") || joystickName.Contains("xinput")) {
	                Xbox360Group.SetActive(true); 
                }
                else if(joystickName.Contains("playstation") || joystickName.Contains("ps4")) {
					PS4Group.SetActive(true); 
                }
                else {
                    Xbox360Group.SetActive(true); 
                }
                break;
        }
 
        Singleton<GameManager>.Instance.ResetPartyModeGame();

        PartyModeButton.GetComponent<Button>().interactable = false;
        // Blocks until a UISubmit press; the party-mode button stays non-interactable until
        // OnIntroAnimationComplete.
        yield return WaitForStartButton();

        if(!Singleton<WebSocketsManager>.Instance.IsConnected) {
	        GeneratingRoomCodeText.SetActive(true);
	        Debug.Log("LobbyController : 279");
	        // Only runs when the socket isn't connected yet; the "generating" text covers the
	        // wait.
	        yield return Singleton<WebSocketsManager>.Instance.StartConnectionCoroutine();
	        GeneratingRoomCodeText.SetActive(false);
		}
		
		// PLAY INTRO ANIM HERE
		CameraAnim.Play();
		DancerFadeAnim.enabled = true;
		DancerFadeAnim.Fade();

		// Waits one frame before polling CameraAnim.isPlaying, then loops until the intro clip
		// ends.
		yield return null;
		while(CameraAnim.isPlaying) {
			yield return null;
		}
		
		OnIntroAnimationComplete();

		// Shows the menu glyph for whichever prompt group the controller check above turned on.
		if(KeyboardGroup.activeInHierarchy) {
			KeyboardMenuButton.SetActive(true);
		}
		else if(Xbox360Group.activeInHierarchy) {
			Xbox360MenuButton.SetActive(true);
		}
		else if(PS4Group.activeInHierarchy) {
			PS4MenuButton.SetActive(true);
		}

		_CanUseMenu = true;

		// Pruning happens only after the menu is usable; pruned users lose their badges via
		// HandleUserPruned.
		Singleton<UserManager>.Instance.PruneInactiveUsers();
	}

	private void Update() {

		if(_SocketClosedThisFrame) {
			_SocketClosedThisFrame = false;
			// Runs once per close signal because the flag is cleared first.
			StartCoroutine(Singleton<ErrorController>.Instance.CheckForRoomDisconnection());
		}

		// PAUSE
		if(!Singleton<MenuPopupController>.Instance.IsOpen && !_GameStartRequest && _CanUseMenu && !Singleton<PopupManager>.Instance.IsPopupOpen) {

			bool startedControllerRemapping = false;
			
			// START
			if(_PlayerController.GetButtonDown("Pause") && !startedControllerRemapping) {
				Singleton<MenuPopupController>.Instance.OpenPopup(_CurrentNavHelper);
			}
		}
	}

	protected override void OnWillBeDestroyed() {
		base.OnWillBeDestroyed();
		// Only unsubscribes from managers that still report Initialized, since either may already
		// be torn down.
		if(Singleton<WebSocketsManager>.Initialized) {
			Singleton<WebSocketsManager>.Instance.OnRoomJoined -= HandleRoomCreated;
			Singleton<WebSocketsManager>.Instance.OnSocketClosed -= HandleSocketClosed;
		}
		if(Singleton<UserManager>.Initialized) {
			Singleton<UserManager>.Instance.OnUserConnected -= HandleUserConnected;
			Singleton<UserManager>.Instance.OnUserDisconnected -= HandleUserDisconnected;
			Singleton<UserManager>.Instance.OnUserReconnected -= HandleUserReconnected;
			Singleton<UserManager>.Instance.OnUserPruned -= HandleUserPruned; 
		}
	}

	/// <summary>
	/// Called once by Start after the camera intro; puts the menu in its mode-select state with
	/// only party mode interactable.
	/// </summary>
	public void OnIntroAnimationComplete() {
		PartyModeButton.GetComponent<Button>().interactable = true;

		MenuContainer.SetActive(true);
		_CurrentNavHelper = MenuContainer.GetComponent<NavigationHelper>();
		NavigationHelper.CurrentHelper = _CurrentNavHelper;

		Singleton<GameManager>.Instance.CurrentMode = GameManager.GameMode.None;
		GameModesContainer.SetActive(true);
		PartyModeButton.GetComponent<Selectable>().Select();

		PlayButton.interactable = false;
		QuitButton.interactable = false;

		MainMenuAnim.Play();
	}

	/// <summary>
	/// Enters party mode. Setting CurrentMode first lets RefreshPlayButton enable Play if enough
	/// users are present. It also switches navigation to the user list and starts the tips and
	/// voice-over loops.
	/// </summary>
	public void HandlePartyModeClick() {
		Singleton<GameManager>.Instance.CurrentMode = GameManager.GameMode.Party;

		ConsoleRotate.Play("LobbyConsoleRotate");


		PartyModeButton.GetComponent<Button>().interactable = false;

		RefreshPlayButton();
		QuitButton.interactable = true;

		QuitButton.Select();

		LogoZoomedIn.SetActive(false);
		LogoZoomedOut.SetActive(false);

		UsersContainer.SetActive(true);
		_CurrentNavHelper = UsersContainer.GetComponent<NavigationHelper>();
		NavigationHelper.CurrentHelper = _CurrentNavHelper;

		_TipsCoroutine = PlayTipsEffect();
		StartCoroutine(_TipsCoroutine);

		Singleton<AudioManager>.Instance.PlayVoiceOver("2.X", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchLobbyAudioClips : LobbyAudioClips);

		// Stops any earlier voice-over loop before starting a new one, so repeated entries don't
		// stack.
		if (_ImpatientVOCoroutine != null)
		{
			StopCoroutine(_ImpatientVOCoroutine);
		}
				
		_ImpatientVOCoroutine = ImpatientVoiceOver();
		StartCoroutine(_ImpatientVOCoroutine);
	}

	/// <summary>
	/// Reverses HandlePartyModeClick: mode back to None, users hidden, navigation returned to the
	/// main menu.
	/// </summary>
	public void HandleQuitClick(){
		Singleton<GameManager>.Instance.CurrentMode = GameManager.GameMode.None;

		UsersContainer.SetActive(false);
		// The tips and impatient voice-over loops must be stopped when leaving party mode. This
		// assumes HandlePartyModeClick ran first, since both are set there.
		StopCoroutine(_TipsCoroutine);
		StopCoroutine(_ImpatientVOCoroutine);
		LogoZoomedOut.SetActive(true);

		ConsoleRotate.Play("LobbyConsoleRotateOut");

		PlayButton.interactable = false;
		QuitButton.interactable = false;

		PartyModeButton.GetComponent<Button>().interactable = true;

		_CurrentNavHelper = MenuContainer.GetComponent<NavigationHelper>();
		NavigationHelper.CurrentHelper = _CurrentNavHelper;

		PartyModeButton.GetComponent<Button>().Select();
	}

	public void HandlePlayClick() {
		StartCoroutine(HandlePlayClickInternal());
	}

	/// <summary>
	/// Input is disabled and _GameStartRequest set before any wait, so further presses or a pause
	/// can't interfere. Only Party mode has a branch.
	/// </summary>
	private IEnumerator HandlePlayClickInternal() {
		Singleton<GameManager>.Instance.ToggleInput(false);
		_GameStartRequest = true;

		switch(Singleton<GameManager>.Instance.CurrentMode) {
		case GameManager.GameMode.Party:

			Singleton<WebSocketsManager>.Instance.UpdateWaitMessage("THE GAME IS STARTING!", false);
			// The intro voice-over plays and is awaited only in the first session; the flag is
			// then cleared so later sessions skip it.
			if(Singleton<GameManager>.Instance.IsFirstSession) {
				yield return Singleton<AudioManager>.Instance.PlayVoiceOverAndWait("4.X", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchUseYourWordsIntroClips : UseYourWordsIntroClips);
				Singleton<GameManager>.Instance.IsFirstSession = false;
			}
			Singleton<GameManager>.Instance.ToggleInput(true);

			Singleton<AudioManager>.Instance.StopMusic();
			Singleton<LoadingScreen>.Instance.TVStatic.SetActive(true);
			Singleton<AudioManager>.Instance.PlaySound("TVStatic");
			// The static effect shows for 0.34 s before AdvanceGame moves on.
			yield return Yielders.Seconds(0.34f);
			Singleton<LoadingScreen>.Instance.TVStatic.SetActive(false);
			Singleton<GameManager>.Instance.AdvanceGame();

			break;
		}
	}

	public void HandleSettingsClick() {
		Singleton<SettingsController>.Instance.OpenPopup(_CurrentNavHelper);
	}

	/// <summary>
	/// Shows the join instructions as TextMeshPro rich text; the host shown depends on the socket
	/// component's environment.
	/// </summary>
	private void HandleRoomCreated(string roomCode) {
		string url = "WWW.PARTYPLAY.EXAMPLE";
		if(Singleton<WebSocketsManager>.Instance.GetComponent<SocketIO.SocketIOComponent>().Environment == SocketIO.SocketIOComponent.EnvironmentType.Development) {
			url = "DEV.PARTYPLAY.EXAMPLE";
		}
		RoomCodeText.text = "Ve a <u><color=#971782FF>" + url + "</color></u> e ingresa el código: <u><color=#971782FF><size=56><b>" + roomCode + "</b></size></color></u>";
	}

	/// <summary>
	/// A new badge is always created. Any existing badge with the same ID is destroyed and removed,
	/// and the new one is appended. Then every badge is re-indexed, so the order stays contiguous
	/// from 0.
	/// </summary>
	private void HandleUserConnected(UserManager.User user) {
		// The "no users" text hides on the first badge; HandleUserPruned shows it again when the
		// list empties.
		if(_UserBadges.Count == 0) { 
			NoUsersText.gameObject.SetActive(false);
		}
		
		var go = Instantiate(UserTemplate);
		go.transform.SetParent(UserContent, false);
		go.transform.localScale = Vector3.one;

		var score = go.GetComponent<UserScore>();
		score.SetUser(user);
		score.HideUser(false);
		StartCoroutine(score.ShowUser());

		for(int i = 0; i < _UserBadges.Count; i++) {
			if(_UserBadges[i].User.ID == user.ID) {
				var badge = _UserBadges[i];
				badge.StopAllCoroutines();
				Destroy(badge.gameObject);
				_UserBadges.Remove(badge);
				break;
			}
		}
		_UserBadges.Add(score);
		for(int i = 0; i < _UserBadges.Count; i++) {
			_UserBadges[i].SetIndex(i);
		}

		// Counts active and disconnected users; when the count equals MaximumActiveUsers, the wait
		// message tells players to press Play.
		if(Singleton<UserManager>.Instance.Users.FindAll(x => x.CurrentState == UserManager.User.State.Active || x.CurrentState == UserManager.User.State.Disconnected).Count == UserManager.MaximumActiveUsers) {
			Singleton<WebSocketsManager>.Instance.UpdateWaitMessage("¡PULSA JUGAR PARA EMPEZAR!", false);
		}

		RefreshPlayButton();		
	}

	/// <summary>
	/// Keeps the badge and only marks it disconnected; Play eligibility counts the user still.
	/// </summary>
	private void HandleUserDisconnected(UserManager.User user) {
		var score = _UserBadges.Find(x => x.User.ID.Equals(user.ID));
		if(score) {
			score.SetDisconnected(true);
		}

		RefreshPlayButton();
	}

	/// <summary>
	/// Unlike a disconnect, pruning removes the badge entirely. Its coroutines are stopped before
	/// Destroy.
	/// </summary>
	private void HandleUserPruned(UserManager.User user) {
		var score = _UserBadges.Find(x => x.User.ID.Equals(user.ID));
		if(score) {
			score.StopAllCoroutines();
			Destroy(score.gameObject);
			_UserBadges.Remove(score);
			if(_UserBadges.Count == 0) {
				NoUsersText.gameObject.SetActive(true);
			}
		}

		RefreshPlayButton();
	}

	/// <summary>
	/// With no badge for this ID, the user is handled as a fresh connection.
	/// </summary>
	private void HandleUserReconnected(UserManager.User user) {
		var score = _UserBadges.Find(x => x.User.ID.Equals(user.ID));
		if(score == null) {
			HandleUserConnected(user);
			return;
		}
		score.SetDisconnected(false);

		RefreshPlayButton();
	}

	private void RefreshPlayButton() {
		// Counts all users, disconnected ones included, against MinimumUsers. Play belongs to party
		// mode and stays off outside it.
		if(Singleton<UserManager>.Instance.Users.Count < Singleton<UserManager>.Instance.MinimumUsers || Singleton<GameManager>.Instance.CurrentMode != GameManager.GameMode.Party) {
			TogglePlayButton(false);
			return;
		}

		TogglePlayButton(true);
	}

	private void TogglePlayButton(bool interactable) {
		PlayButton.interactable = interactable;
	}

	private void ShowContainer(GameObject containerToShow, GameObject[] objsToHide = null) {}

	/// <summary>
	/// Polls UISubmit each frame. On the press it hides every platform's submit glyph, whichever
	/// was shown.
	/// </summary>
	private IEnumerator WaitForStartButton() {

		while(true) {

			if(_PlayerController.GetButtonDown("UISubmit")) {

				KeyboardEnterButton.SetActive(false);
				XboxOneAButton.SetActive(false);
				Xbox360AButton.SetActive(false);
				PS4XButton.SetActive(false);
				WiiUAButton.SetActive(false);
				
				yield break;
			}

			yield return null;
		}
	}

	/// <summary>
	/// First line plays after 30 s, then every 90 s: at 30 s, 120 s, 210 s… until _GameStartRequest
	/// is set.
	/// </summary>
	private IEnumerator ImpatientVoiceOver() {
		yield return Yielders.Seconds(30);
		while(!_GameStartRequest) {
			Singleton<AudioManager>.Instance.PlayVoiceOver("3.X", Singleton<GameManager>.Instance.CurrentLanguage == GameManager.LanguageSettings.French ? FrenchImpatientVO : ImpatientVO);
			yield return Yielders.Seconds(90);
		}
	}

	private void HandleSocketClosed() {
		_SocketClosedThisFrame = true;
	}

	/// <summary>
	/// A shuffle bag: the list refills with all tips only once it is empty, so with 5 tips each
	/// shows once per round. Each tip takes about 11 s (0.5 s fade in, 10 s hold, 0.5 s fade out),
	/// so a round lasts about 55 s.
	/// </summary>
	private IEnumerator PlayTipsEffect() {
		List<string> allTips = new List<string>();
		TipText.color = Color.black;
		while(true) {
			allTips.AddRange(_Tips);
			while(allTips.Count > 0) {
				string tip = allTips[UnityEngine.Random.Range(0, allTips.Count)];
				allTips.Remove(tip);
				TipText.text = tip;
				
				yield return TipText.DOFade(1, 0.5f).WaitForCompletion();
				yield return new WaitForSeconds(10);
				yield return TipText.DOFade(0, 0.5f).WaitForCompletion();
			}
		}
	}
}
