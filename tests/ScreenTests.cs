// Job 22: the screen pieces, each on objects the test gives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ScreenTests
{
    /// <summary>
    /// Builds a Popup whose container and backdrop start hidden; the button inside the container is
    /// the selectable that gets the selection once the popup has focus.
    /// </summary>
    static Popup MakePopup(string name)
    {
        var popup = Kit.Make(name).AddComponent<Popup>();
        popup.Container = Kit.Make("Container", popup.transform, typeof(RectTransform), typeof(CanvasGroup)).transform;
        popup.Container.gameObject.SetActive(false);
        popup.Backdrop = Kit.Make("Backdrop", popup.transform, typeof(RectTransform)).transform;
        popup.Backdrop.gameObject.SetActive(false);
        popup.Navigation = popup.gameObject.AddComponent<NavigationHelper>();
        popup.Navigation.Selectable = Kit.Add<Button>(popup.Container);
        return popup;
    }

    static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    [Fact]
    public void PopupsStackCloseOnCancelFromTheTopAndHandFocusBack()
    {
        Kit.Quiet();
        var lobby = Kit.Add<NavigationHelper>();
        lobby.Selectable = Kit.Add<Button>(lobby.transform);
        lobby.Select();
        var (a, b) = (MakePopup("A"), MakePopup("B"));
        var events = new List<string>();
        a.PopupDidOpen += p => events.Add("opened");
        // The close handler records whether focus is already back at the lobby when it runs.
        a.PopupDidClose += p => events.Add("closed, focus back " + (NavigationHelper.CurrentHelper == lobby));

        // Opening shows the backdrop at once with the container at scale zero and no focus; 0.35 s
        // later the container is at full scale, the popup has focus and its button is selected.
        a.Open(lobby);
        Assert.True(a.IsOpen && a.Backdrop.gameObject.activeSelf && a.Container.localScale == Vector3.zero && !a.HasFocus);
        Kit.Run(0.35f);
        Assert.True(a.Container.localScale == Vector3.one && a.HasFocus && Selected == a.Navigation.Selectable.gameObject);

        // With B opened from A, only the top popup shows a backdrop.
        b.Open(a.Navigation);
        Kit.Run(0.35f);
        Assert.True(b.HasFocus && !a.Backdrop.gameObject.activeSelf && b.Backdrop.gameObject.activeSelf);
        // Cancel closes the top popup: one frame later B is still open but has already handed the
        // backdrop back to A.
        World.Player.Press("UICancel");
        EngineHost.RunFrame(0.05f);
        Assert.True(b.IsOpen && !b.Backdrop.gameObject.activeSelf && a.Backdrop.gameObject.activeSelf);
        // After B's closing animation its container is hidden, and A has focus again with its
        // button selected.
        Kit.Run(0.35f);
        Assert.False(b.IsOpen || b.Container.gameObject.activeSelf);
        Assert.True(a.IsOpen && a.HasFocus && Selected == a.Navigation.Selectable.gameObject);

        // A second Cancel closes A and gives the selection back to the lobby; each handler ran
        // exactly once.
        World.Player.Press("UICancel");
        Kit.Run(0.4f);
        Assert.False(a.IsOpen || PopupManager.Instance.IsPopupOpen);
        Assert.True(Selected == lobby.Selectable.gameObject);
        Assert.Equal(new[] { "opened", "closed, focus back True" }, events);
        Kit.Destroy(lobby, a, b);
    }

    [Fact]
    public void TheSpinnerCountsItsHoldersAndDebugPiecesStayOnlyInDebugBuilds()
    {
        World.Boot();
        var spinner = SpinnerController.Instance;
        // Two calls turn the spinner on and one turns it off, so it stays on; the notice asked for
        // by the first call is off after the later calls.
        spinner.SetActive(true, true);
        spinner.SetActive(true);
        spinner.SetActive(false);
        Assert.True(spinner.Active && spinner.Container.activeSelf && !spinner.CopyrightNotice.activeSelf);
        // The extra off call owes nothing: the next on call shows the spinner again, now with the
        // notice.
        spinner.SetActive(false);
        spinner.SetActive(false);
        Assert.False(spinner.Active || spinner.Container.activeSelf);
        spinner.SetActive(true, true);
        Assert.True(spinner.Active && spinner.CopyrightNotice.activeSelf);
        spinner.SetActive(false);

        // The scene's overlay removed itself: this is no debug build.
        Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(DebugText)));
        // In a non-debug build DebugOnly removes its object within 0.1 s; the comparison with null
        // uses Unity's == for destroyed objects.
        var removed = Kit.Add<DebugOnly>();
        Kit.Run(0.1f);
        Assert.True(removed == null);
        // The debug flag is set only for this block and restored in finally.
        Debug.isDebugBuild = true;
        try
        {
            var overlay = Kit.Make("Overlay", null, typeof(TextMeshProUGUI)).AddComponent<DebugText>();
            // With a line limit of 1, two logs still show both lines, and the third replaces them
            // with its own line.
            overlay.LineLimit = 1;
            foreach (var line in new[] { "one", "two" }) Debug.Log(line);
            Assert.Equal("one\ntwo\n", overlay.GetComponent<TextMeshProUGUI>().text);
            Debug.Log("three");
            Assert.Equal("three\n", overlay.GetComponent<TextMeshProUGUI>().text);
            // In a debug build DebugOnly keeps its object.
            var kept = Kit.Add<DebugOnly>();
            Kit.Run(0.1f);
            Assert.True(kept != null);
            Kit.Destroy(overlay, kept);
            // This log runs after the overlay has been destroyed.
            Debug.Log("after the overlay");
        }
        finally { Debug.isDebugBuild = false; }
    }

    [Fact]
    public void LightsWheelsCirclesAnimatorsAndSequencesStepAtTheirRates()
    {
        Kit.Quiet();
        var root = Kit.Make("Pieces").transform;
        GameObject[] Items(string name, int count, Transform parent) =>
            Enumerable.Range(0, count).Select(i => Kit.Make(name + i, parent)).ToArray();
        var lights = Kit.Add<BlankOLights>(root);
        lights.Lights = Items("Light", 3, lights.transform);
        // A copy of the three lights, used to find the single lit one each frame.
        var bulbs = lights.Lights.ToArray();
        var strip = Kit.Add<SurveySaysLights>(root);
        // Twenty final-score lights, each with its off and on images set into private fields.
        var finals = Enumerable.Range(0, 20).Select(i =>
        {
            var light = Kit.Add<FinalScoreLight>(strip.transform);
            Kit.Put(light, "_OffImage", Kit.Add<Image>(light.transform));
            Kit.Put(light, "_OnImage", Kit.Add<Image>(light.transform));
            return light;
        }).ToArray();
        Kit.Put(strip, "_FinalScoreLights", finals);
        var wheel = Kit.Add<BlankOWheel>(root);
        (wheel.DoesRewind, wheel.Speed, wheel.TimeBeforeRewind, wheel.StopTime, wheel.RewindingTime) = (true, 10f, 0.975f, 0.475f, 0.725f);
        var skull = Kit.Add<SkullSpin>(root);
        var circle = Kit.Add<SurveySaysIntroCircle>(root);
        circle.ParentCanvas = Kit.Add<CanvasScaler>(root);
        circle.ParentCanvas.referenceResolution = new Vector2(1470, 800);
        circle.Speed = 1000f;
        var animator = Kit.Make("Animated", root, typeof(Image)).AddComponent<UIImageAnimator>();
        animator.Sprites = new[] { new Sprite(), new Sprite(), new Sprite() };
        // At 10 FPS each sprite lasts 0.1 s, that is two 0.05 s frames.
        animator.FPS = 10f;
        var sequence = Kit.Add<SequenceActivate>(root);
        (sequence.Sequence, sequence.UpdateRate, sequence.ActivateOnStart) = (Items("Step", 3, sequence.transform), 0.35f, true);
        int[] Shown() => Enumerable.Range(0, 3).Where(i => sequence.Sequence[i].activeSelf).ToArray();

        var sprites = new List<int>();
        var lit = new List<GameObject>();
        // Twelve frames of 0.05 s make 0.6 s, and the sprite and lit bulb are recorded after each
        // one.
        for (int i = 0; i < 12; i++)
        {
            EngineHost.RunFrame(0.05f);
            sprites.Add(System.Array.IndexOf(animator.Sprites, animator.GetComponent<Image>().sprite));
            lit.Add(bulbs.Single(b => b.activeSelf));
        }
        // Collapsing repeats gives 0, 1, 2, 0, 1, 2: six sprite changes in 0.6 s.
        Assert.Equal(new[] { 0, 1, 2, 0, 1, 2 }, sprites.Where((s, i) => i == 0 || s != sprites[i - 1]));
        // Exactly one bulb is lit each frame; it changes between frames 4 and 5 and again between
        // 9 and 10, that is every five frames or 0.25 s, and visits all three.
        Assert.True(lit.Distinct().Count() == 3 && lit[4] != lit[5] && lit[5] == lit[9] && lit[9] != lit[10]);
        bool[] Lit() => finals.Select(f => Kit.Get<Image>(f, "_OnImage").gameObject.activeSelf).ToArray();
        Assert.DoesNotContain(true, Lit());
        // SetLights(0.3) lights indices 1 to 14, and 0.35 s later the lit window has moved up one,
        // to 2 to 15.
        strip.SetLights(0.3f);
        Assert.Equal(Enumerable.Range(0, 20).Select(i => i >= 1 && i <= 14), Lit());
        Kit.Run(0.35f);
        Assert.Equal(Enumerable.Range(0, 20).Select(i => i >= 2 && i <= 15), Lit());

        Kit.Run(0.3f); // 1.25 s in: the wheel has stopped, the circle is on its way
        // Elapsed time is 0.6 + 0.35 + 0.3 = 1.25 s: the wheel is at 10°, the skull at 285°, the
        // circle at x 700, and only the first step shows.
        Assert.Equal(new[] { 10f, 285f, 700f }, new[] { wheel.transform.localEulerAngles.z, skull.transform.localEulerAngles.z, circle.transform.localPosition.x }.Select(v => (float)Math.Round(v, 1)));
        Assert.Equal(new[] { 0 }, Shown());
        Kit.Run(0.75f); // 2 s in: rewinding at four times the speed; the circle wrapped round
        // The wheel is at 350° and the circle at x −240, and only the third step shows.
        Assert.True(Math.Abs(wheel.transform.localEulerAngles.z - 350f) < 0.1f && Math.Abs(circle.transform.localPosition.x + 240f) < 0.1f);
        Assert.Equal(new[] { 2 }, Shown());
        // After Deactivate the wheel goes on to 341.5° while the shown step stays the third.
        sequence.Deactivate();
        Kit.Run(0.9f); // forward again after a whole stop; the sequence stays stopped
        Assert.True(Math.Abs(wheel.transform.localEulerAngles.z - 341.5f) < 0.1f && Shown().SequenceEqual(new[] { 2 }));
        Kit.Destroy(root);
    }

    [Fact]
    public void IntrosPlayTheirLogoAfterADelayUnlessTheirRoutineIsStopped()
    {
        Kit.Quiet();
        // The component is added while its object is inactive, so the logo, a child Animation with
        // a 2 s clip at (5, 5), is set into LogoAnim before the component wakes.
        T Intro<T>(string name) where T : MonoBehaviour
        {
            var go = Kit.Make(name);
            go.SetActive(false);
            var intro = go.AddComponent<T>();
            var logo = Kit.Add<Animation>(go.transform);
            logo.clip = new AnimationClip { length = 2f };
            logo.transform.localPosition = new Vector3(5, 5, 0);
            Kit.Put(intro, "LogoAnim", logo);
            return intro;
        }
        var (blanko, survey) = (Intro<BlankoMaticIntro>("BlankoIntro"), Intro<SurveySaysIntro>("SurveyIntro"));
        var (blankoLogo, surveyLogo) = (blanko.LogoAnim, survey.LogoAnim);
        void Enable(bool active) { blanko.gameObject.SetActive(active); survey.gameObject.SetActive(active); }
        // The logos are still idle at 0.7 s and playing by 0.8 s.
        Enable(true);
        Kit.Run(0.7f);
        Assert.False(blankoLogo.isPlaying || surveyLogo.isPlaying);
        Kit.Run(0.1f);
        Assert.True(blankoLogo.isPlaying && surveyLogo.isPlaying);
        // Disabling moves each logo to its start position: x −1836 for one and y 902 for the
        // other.
        Enable(false);
        Assert.True(blankoLogo.transform.position.x == -1836f && surveyLogo.transform.position.y == 902f);
        blankoLogo.Stop();
        surveyLogo.Stop();
        // Disabled: Survey Says stops its routine; Blank-o-Matic stops a new enumerator, i.e. nothing.
        Enable(true);
        blanko.enabled = survey.enabled = false;
        Kit.Run(0.8f);
        Assert.True(blankoLogo.isPlaying && !surveyLogo.isPlaying);
        // Deactivating the object stops every routine on it.
        blankoLogo.Stop();
        // The component is on but its object is toggled off, on and off; 0.8 s later the logo has
        // not played.
        blanko.enabled = true;
        blanko.gameObject.SetActive(false);
        blanko.gameObject.SetActive(true);
        blanko.gameObject.SetActive(false);
        Kit.Run(0.8f);
        Assert.False(blankoLogo.isPlaying);
        Kit.Destroy(blanko, survey);
    }

    [Fact]
    public void FadesTheGameTimerAndTheCompanySplashDoWhatTheirCodeSays()
    {
        Kit.Quiet();
        var fade = Kit.Add<FadeSprite>();
        var sprite = fade.GetComponent<SpriteRenderer>();
        int completed = 0;
        fade.OnComplete = new UnityEvent();
        fade.OnComplete.AddListener(() => completed++);
        (fade.StartingValue, fade.FinalValue, fade.FadeDuration, fade.TimeToStart) = (0.8f, 0.2f, 1f, 0.5f);
        // At 0.4 s the alpha is still 0.8; by 1.6 s it is 0.2 within 1e-5, and OnComplete has run
        // once.
        Kit.Run(0.4f);
        Assert.Equal(0.8f, sprite.color.a);
        Kit.Run(1.2f);
        Assert.True(System.Math.Abs(sprite.color.a - 0.2f) < 1e-5f && completed == 1);
        // SetColor kills a running fade: it neither goes on nor completes.
        fade.Fade();
        // The fade is restarted and, 0.8 s in, SetColor sets red.
        Kit.Run(0.8f);
        fade.SetColor(Color.red);
        Kit.Run(1f);
        Assert.True(sprite.color == Color.red && completed == 1);

        var timer = Kit.Add<GameTimer>();
        var face = Kit.Make("Face", timer.transform).transform;
        timer.Nixies = Enumerable.Range(0, 10).Select(i => new Sprite()).ToArray();
        timer.Digits = new[] { Kit.Add<Image>(face), Kit.Add<Image>(face) };
        // SetTime(47) puts the ones digit in the first image and the tens in the second:
        // Nixies[7], then Nixies[4].
        timer.SetTime(47);
        Assert.True(timer.Digits[0].sprite == timer.Nixies[7] && timer.Digits[1].sprite == timer.Nixies[4]);
        // Hide deactivates the timer object and Show activates it again.
        timer.Hide();
        Assert.False(timer.gameObject.activeSelf);
        timer.Show();
        // A 0.5 s shake leaves the face rotated at 0.2 s and back at 0° (mod 360, to three places)
        // by 0.6 s.
        timer.Shake(0.5f);
        Kit.Run(0.2f);
        Assert.NotEqual(0f, face.localEulerAngles.z);
        Kit.Run(0.4f);
        Assert.Equal(0f, face.localEulerAngles.z % 360f, 3);

        var splash = Kit.Add<CompanySplash>();
        (splash.Audio, splash.Sign, splash.SignOnSprite) = (splash.gameObject.AddComponent<AudioSource>(), Kit.Add<Image>(splash.transform), new Sprite());
        // A 1 s clip plays and the sign takes its on sprite; by 1.05 s the audio has stopped.
        splash.PlaySound(Kit.Clip("Chime", 1f));
        splash.SetSignSprite();
        Assert.True(splash.Audio.isPlaying && splash.Sign.sprite == splash.SignOnSprite);
        Kit.Run(1.05f);
        Assert.False(splash.Audio.isPlaying);
        Kit.Destroy(fade, timer, splash);
    }

    [Fact]
    public void ScoreTicketsAndReactionAwardsAnimateAsTheirCodeSays()
    {
        Kit.Quiet();
        var user = new UserManager.User("ticket-test", "Ana") { Score = 500 };
        var ticket = Kit.Add<UserScore>();
        (ticket.NameText, ticket.ScoreText) = (Kit.Add<TextMeshProUGUI>(ticket.transform), Kit.Add<TextMeshProUGUI>(ticket.transform));
        (ticket.TicketBG, ticket.ConnectedSprite, ticket.DisconnectedSprite) = (Kit.Add<Image>(ticket.transform), new Sprite(), new Sprite());
        var host = Kit.Add<RoutineHost>();
        // SetUser fills the name and score texts, and index 2 tilts the ticket to 8°.
        ticket.SetUser(user);
        ticket.SetIndex(2);
        Assert.True(ticket.NameText.text == "Ana" && ticket.ScoreText.text == "500");
        Assert.Equal(8f, ticket.transform.localEulerAngles.z, 2);
        // HideUser sets the scale to zero; the ShowUser coroutine brings it back to one within
        // 1.05 s and keeps the 8° tilt.
        ticket.HideUser();
        Assert.True(ticket.transform.localScale == Vector3.zero);
        host.StartCoroutine(ticket.ShowUser());
        Kit.Run(1.05f);
        Assert.True(ticket.transform.localScale == Vector3.one);
        Assert.Equal(8f, ticket.transform.localEulerAngles.z, 2);
        // RefreshScore shows the new score at once in red and turns it black again within 0.3 s.
        user.Score = 300;
        host.StartCoroutine(ticket.RefreshScore("Register"));
        Assert.True(ticket.ScoreText.text == "300" && ticket.ScoreText.color == Color.red);
        Kit.Run(0.3f);
        Assert.True(ticket.ScoreText.color == Color.black);
        // While disconnected, the ticket has scale (1, 1, 0), a hidden score and the disconnected
        // sprite, even right after HideUser.
        user.CurrentState = UserManager.User.State.Disconnected;
        ticket.SetDisconnected(true);
        ticket.HideUser();
        EngineHost.RunFrame(0.05f);
        Assert.True(ticket.transform.localScale == new Vector3(1, 1, 0) && !ticket.ScoreText.gameObject.activeSelf && ticket.TicketBG.sprite == ticket.DisconnectedSprite);
        // Back, the ticket takes the visibility last asked for: hidden.
        user.CurrentState = UserManager.User.State.Active;
        ticket.SetDisconnected(false);
        EngineHost.RunFrame(0.05f);
        Assert.True(ticket.transform.localScale == Vector3.zero && ticket.ScoreText.gameObject.activeSelf && ticket.TicketBG.sprite == ticket.ConnectedSprite);

        var gm = GameManager.Instance;
        var save = SaveManager.Instance;
        // The voice-over setting and the VO_14.X key are saved here and restored in finally.
        var (voiceOver, hadKey, key) = (gm.EnableVoiceOver, save.HasKey("VO_14.X"), save.GetInt("VO_14.X"));
        try
        {
            gm.EnableVoiceOver = true;
            var award = Kit.Add<ReactionAwardElement>();
            var (icon, title) = (Kit.Add<Image>(award.transform), Kit.Add<Image>(award.transform));
            title.rectTransform.anchoredPosition = new Vector2(0, -20);
            (award.SpectatorClips, award.AlsoSpectatorClips) = (new[] { Kit.Clip("spectators", 7f) }, new[] { Kit.Clip("also", 7f) });
            Kit.Put(award, "_IconImage", icon);
            Kit.Put(award, "_TitleImage", title);
            Kit.Put(award, "_IconEndPositionY", 100f);
            Kit.Put(award, "_TitleEndPositionY", 50f);
            // The coroutine records the time ShowReaction ended; the spectators clip starts at
            // once.
            float start = Time.time, end = -1;
            IEnumerator Show() { yield return award.ShowReaction(UserManager.User.Reaction.Lol, new Vector2(300, 200), false); end = Time.time; }
            host.StartCoroutine(Show());
            Assert.Equal("spectators", AudioManager.Instance.VOAudioSource.clip.name);
            // Within 1.05 s the icon and the title reach the end Y values set in their private
            // fields.
            Kit.Run(1.05f);
            Assert.True(icon.rectTransform.anchoredPosition.y == 100f && title.rectTransform.anchoredPosition.y == 50f);
            World.RunUntil(() => end >= 0, 10f, "the award to end");
            // The award lasts between 7 and 7.1 s, the length of the clips given.
            Assert.InRange(end - start, 7f, 7.1f);
            // At the end the icon sits at the position passed in, at scale 0.35 and unrotated, and
            // the title is back at −20.
            Assert.True(icon.rectTransform.anchoredPosition == new Vector2(300, 200) && icon.transform.localScale == Vector3.one * 0.35f);
            Assert.True(title.rectTransform.anchoredPosition.y == -20f && icon.transform.localEulerAngles.z % 360f < 1e-3f);
            Kit.Destroy(award);
        }
        finally
        {
            gm.EnableVoiceOver = voiceOver;
            if (hadKey) save.SetInt("VO_14.X", key); else save.DeleteKey("VO_14.X");
        }
        Kit.Destroy(ticket, host);
    }

    [Fact]
    public void TheWiiUFeedWritesItsValuesIntoTheTaggedControllerEveryFrame()
    {
        World.Boot();
        var controllers = World.Player.controllers;
        // The custom controller is looked up by the tag the feed component uses.
        var pad = (CustomController)controllers.GetControllerWithTag(ControllerType.Custom, WiiUCustomController.ControllerTag);
        // The error count is taken as a baseline, so only errors logged from here on are counted.
        int errors = EngineHost.Errors.Count;
        // Without the controller, the feed logs exactly one "not found" error in its first frame;
        // it is removed so the final count check holds, and then a tagged controller is added.
        if (pad == null)
        {
            // Without its controller the feed logs that once and feeds nothing.
            var lone = Kit.Add<WiiUCustomController>();
            EngineHost.RunFrame(0.05f);
            Assert.Contains("not found", Assert.Single(EngineHost.Errors.Skip(errors)));
            EngineHost.Errors.RemoveAt(errors);
            Kit.Destroy(lone);
            controllers.AddController(pad = new CustomController(WiiUCustomController.ControllerTag));
        }
        var feed = Kit.Add<WiiUCustomController>();
        // Values set on the controller before a frame are replaced by the feed's own values in
        // that frame, false and 0 here, with no new error.
        pad.SetButtonValue("A", true);
        pad.SetAxisValue("HorizontalAxis", 0.5f);
        EngineHost.RunFrame(0.05f);
        Assert.False(pad.ButtonValue("A"));
        Assert.Equal(0f, pad.AxisValue("HorizontalAxis"));
        Assert.Equal(errors, EngineHost.Errors.Count);
        Kit.Destroy(feed);
    }
}
