/*
 * Plays the countdown movie and then the credits movie on ScreenImage, and zooms the camera in
 * during the countdown. It also shows the button icon that matches player 0's controller. Start
 * and Update share _BackToLobby, so only one of them sends the game back to the lobby. Start does
 * so when the credits end, and Update does so when Pause is pressed.
 */
using System.Collections;
using DG.Tweening;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class CreditsController : MonoBehaviour
{
	public static string CreditsPath = "Videos/UYWCredits";

	public RawImage ScreenImage;

	public MoviePlayer Player;

	public Camera MainCamera;

	[Header("Platform Specific")]
	public GameObject DesktopIcon;

	public GameObject PS4Icon;

	public GameObject WiiUIcon;

	public GameObject SwitchIcon;

	public GameObject XboxOneIcon;

	public GameObject Xbox360Icon;

	private bool _BackToLobby;

	private Player _PlayerController;

	private IEnumerator Start()
	{
		_PlayerController = ReInput.players.GetPlayer(0);
		// Picks the controller in this order: last active, then the first joystick, then the
		// keyboard.
		Controller controller = _PlayerController.controllers.GetLastActiveController();
		if (controller == null)
		{
			if (_PlayerController.controllers.joystickCount > 0)
			{
				controller = _PlayerController.controllers.Joysticks[0];
			}
			else
			{
				controller = _PlayerController.controllers.Keyboard;
			}
		}
		switch (controller.type)
		{
		case ControllerType.Keyboard:
			DesktopIcon.SetActive(value: true);
			break;
		case ControllerType.Joystick:
		{
			// The lowercased hardware name chooses the icon. Names containing xbox or xinput, and
			// any unrecognized joystick, show the Xbox 360 icon; playstation or ps4 shows the PS4
			// icon. Other controller types show no icon.
			string hardwareName = ((Joystick)controller).hardwareName.ToLower();
			if (hardwareName.Contains("xbox") || hardwareName.Contains("xinput"))
			{
				Xbox360Icon.SetActive(value: true);
			}
			else if (hardwareName.Contains("playstation") || hardwareName.Contains("ps4"))
			{
				PS4Icon.SetActive(value: true);
			}
			else
			{
				Xbox360Icon.SetActive(value: true);
			}
			break;
		}
		}
		Player.Target = ScreenImage;
		yield return Player.Play(SubTheTitleController.CountdownMoviePath, false, false);
		// Over 4 seconds the camera zooms to orthographic size 1.85 and moves to local y 0.21,
		// while the countdown plays.
		MainCamera.DOOrthoSize(1.85f, 4f);
		MainCamera.transform.DOLocalMoveY(0.21f, 4f);
		while (Player.IsPlaying)
		{
			yield return null;
		}
		// A Pause during the countdown has already gone back to the lobby.
		if (_BackToLobby)
		{
			yield break;
		}
		yield return Player.Play(CreditsPath, false, false);
		yield return Yielders.Seconds(1f);
		while (Player.IsPlaying)
		{
			yield return null;
		}
		// Skips the return if Pause already triggered it during the credits.
		if (!_BackToLobby)
		{
			_BackToLobby = true;
			Singleton<GameManager>.Instance.StartCoroutine(Singleton<GameManager>.Instance.BackToLobby());
		}
	}

	private void Update()
	{
		// Pause works only until a return has begun. It stops and unloads the movie, then sets the
		// flag so Start will not return to the lobby a second time.
		if (!_BackToLobby && _PlayerController.GetButtonDown("Pause"))
		{
			if (Player.IsPlaying)
			{
				Player.Stop();
			}
			Player.Unload();
			_BackToLobby = true;
			Singleton<GameManager>.Instance.StartCoroutine(Singleton<GameManager>.Instance.BackToLobby());
		}
	}
}
