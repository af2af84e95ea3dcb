/*
 * Plays music through one source, sound effects through a pool of sources that grows on demand,
 * and voice-overs through a dedicated source. Music is looked up by ID in _Music, and the entry's
 * LPM clip and volume are used while GameManager's LetsPlayMode is on. The source volume is the
 * requested volume times the entry volume times MusicVolume. A mode-change event from
 * SettingsController swaps playing music to its counterpart clip. Sound and voice-over variant
 * arrays rotate through their clips using an index saved in SaveManager under a prefixed key.
 * Title music plays once without looping, then Update switches to the looping "InactiveUsers"
 * track.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class AudioManager : Singleton<AudioManager> {
    /// <summary>
    /// ID is the name matched by PlayMusic and PlaySound; Volume multiplies whatever volume the
    /// caller asks for.
    /// </summary>
    [System.Serializable]
    public class AudioEntry {
        public AudioClip Clip;
        public string ID = string.Empty;

        public float Volume = 1f;
    }

    [System.Serializable]
    public class MusicEntry : AudioEntry {
        public AudioClip LPMClip;
        public float LPMVolume = 1f;
    }

    /// <summary>
    /// Raised by TitleMusicCoroutine and polled by Update to detect the end of the title track.
    /// </summary>
    private bool _PlayingTitleMusic;

    private Coroutine _TitleMusicCoroutine;

    [SerializeField]
    private AudioSource _VoiceOverAudioSource;

    [SerializeField]
    private AudioSource _MusicAudioSource;

    /// <summary>
    /// Never shrinks: sources are reused once idle, so its size is the largest number of sounds
    /// that have played at once.
    /// </summary>
    private List<AudioSource> _SoundAudioSources = new List<AudioSource>();

    [SerializeField]
    private MusicEntry[] _Music;

    [SerializeField]
    private AudioEntry[] _SFX;

    /// <summary>
    /// Requested volume times entry volume, e.g. 0.8 × 0.5 = 0.4; the source plays at this times
    /// MusicVolume.
    /// </summary>
    private float _BaseMusicVolume = 1f;
    /// <summary>
    /// The volume the playing music was asked for, before its entry's volume.
    /// </summary>
    private float _RequestedMusicVolume = 1f;
    private float _MusicVolume = 1f;

    public AudioSource VOAudioSource {
        get { return _VoiceOverAudioSource; }
    }

    public bool IsMusicPlaying {
        get { return _MusicAudioSource.isPlaying; }
    }

    public float MusicVolume {
        get { return _MusicVolume; }
        // Reapplies at once, e.g. base 0.4 with a MusicVolume of 0.5 gives a source volume of 0.2.
        set {
            _MusicVolume = value;
            _MusicAudioSource.volume = _BaseMusicVolume * _MusicVolume;
        }
    }

    /// <summary>
    /// Multiplies every sound and voice-over volume; as an auto-property it starts at 0 until
    /// assigned.
    /// </summary>
    public float SoundVolume { get; set; }

    // **************************************************
    // Unity
    // **************************************************

    protected override void Init() {
        base.Init();

        Singleton<SettingsController>.Instance.OnLetsPlayModeChanged += this.HandleLetsPlayModeChanged;
    }

    private void Update() {
        if (!Initialized)
            return;

        // A paused or stopped source also counts as not playing here. Clearing the flag makes the
        // switch happen only once.
        if (_PlayingTitleMusic && !_MusicAudioSource.isPlaying) {
            PlayMusic("InactiveUsers", 0.8f);
            _PlayingTitleMusic = false;
        }
    }

    protected override void OnWillBeDestroyed() {
        base.OnWillBeDestroyed();

        if (Singleton<SettingsController>.Initialized)
            Singleton<SettingsController>.Instance.OnLetsPlayModeChanged -= this.HandleLetsPlayModeChanged;
    }

    // **************************************************
    // MUSIC
    // **************************************************

    public void PlayMusic(string musicName, float volume = 1f, bool looping = true) {
        // First throws if no entry has this ID; the warning below covers only an entry with no
        // clip for the current mode.
        MusicEntry entry =
            _Music.First(q => q.ID.Equals(musicName));

        AudioClip clip = null;
        if (Singleton<GameManager>.Instance.LetsPlayMode) {
            clip = entry.LPMClip;
        } else {
            clip = entry.Clip;
        }

        if (clip) {
            float baseVol = entry.Volume;
            if (Singleton<GameManager>.Instance.LetsPlayMode) {
                baseVol = entry.LPMVolume;
            }

            // Kept so a mode change can rebuild the base volume with the other column's entry
            // volume.
            _RequestedMusicVolume = volume;
            _BaseMusicVolume = volume * baseVol;

            _MusicAudioSource.clip = clip;
            _MusicAudioSource.volume = _BaseMusicVolume * MusicVolume;
            _MusicAudioSource.loop = looping;
            _MusicAudioSource.Play();
        } else {
            Debug.LogWarning("[AudioManager] Music file not found [" + musicName + "].");
        }
    }

    public void PlayTitleMusic() {
        _TitleMusicCoroutine = StartCoroutine(TitleMusicCoroutine());
    }

    public void StopTitleMusic() {
        // Without the flag, Update no longer switches tracks; the title clip itself keeps playing.
        _PlayingTitleMusic = false;
        if (_TitleMusicCoroutine != null) {
            StopCoroutine(_TitleMusicCoroutine);
            _TitleMusicCoroutine = null;
        }
    }

    public void SetMusicVolume(float volume) {
        // Killing tweens on this source first stops an earlier fade from fighting this one. The
        // target ignores the entry volume, e.g. 1 with MusicVolume 0.5 fades to 0.5.
        DOTween.Kill(_MusicAudioSource);
        _MusicAudioSource.DOFade(volume * MusicVolume, 0.5f);
    }

    public void PauseMusic() {
        _MusicAudioSource.Pause();
    }

    public void FadeOutMusic(float timeToFade, float target = 0f) {
        DOTween.Kill(_MusicAudioSource);
        // Scaled by MusicVolume like SetMusicVolume. The source keeps playing after the fade, even
        // at the default target of 0.
        _MusicAudioSource.DOFade(target * MusicVolume, timeToFade);
    }

    public void UnpauseMusic() {
        _MusicAudioSource.UnPause();
    }

    public void StopMusic() {
        _MusicAudioSource.Stop();
    }

    // **************************************************
    // Sounds
    // **************************************************

    public void PlaySound(string soundName) {
        AudioClip audioClip = null;
        var volume = 1f;
        // The first _SFX entry with a matching ID wins.
        foreach (var entry in _SFX) {
            if (entry.ID == soundName) {
                audioClip = entry.Clip;
                volume = entry.Volume;
                break;
            }
        }

        if (audioClip == null) {
            // Clips found only under Resources play at volume 1.
            audioClip = Resources.Load<AudioClip>(string.Format("Audio/Sounds/{0}", soundName));
            volume = 1f;
        }

        if (audioClip) {
            PlaySound(audioClip, volume);
        } else {
            Debug.LogWarning("[AudioManager] Sound file not found [" + soundName + "].");
        }
    }

    /// <summary>
    /// Returns the source so the caller can stop or inspect it. Once it goes idle, the pool may
    /// hand it to another sound.
    /// </summary>
    public AudioSource PlaySound(AudioClip audioClip, float volume = 1f) {
        AudioSource audioSource = FindAvailableSoundAudioSource();

        audioSource.clip = audioClip;
        audioSource.volume = SoundVolume * volume;
        audioSource.Play();

        return audioSource;
    }

    public IEnumerator PlaySoundAndWait(AudioClip audioClip, float volume = 1f) {
        AudioSource audioSource = FindAvailableSoundAudioSource();

        audioSource.clip = audioClip;
        audioSource.volume = SoundVolume * volume;
        audioSource.Play();

        // The source stays busy while this waits, so FindAvailableSoundAudioSource will not reuse
        // it mid-clip.
        while (audioSource.isPlaying) {
            yield return null;
        }
    }

    public void PlaySound(string key, AudioClip[] audioVariants, float volume = 1f) {
        int index = 0;
        if (Singleton<SaveManager>.Instance.HasKey("SFX_" + key)) {
            // Advances the saved index modulo the count, e.g. with 3 variants a stored 2 becomes
            // 0. The first call uses 0. audioVariants must be non-empty.
            index = (Singleton<SaveManager>.Instance.GetInt("SFX_" + key) + 1) % audioVariants.Length;
        }

        Singleton<SaveManager>.Instance.SetInt("SFX_" + key, index);

        AudioSource audioSource = FindAvailableSoundAudioSource();
        audioSource.clip = audioVariants[index];
        audioSource.volume = SoundVolume * volume;
        audioSource.Play();
    }

    // **************************************************
    // VOICE OVERS
    // **************************************************

    public IEnumerator PlayVoiceOverAndWait(string key, AudioClip[] voVariants) {
        // Returns before touching the saved rotation.
        if (voVariants == null || voVariants.Length == 0)
            yield break;

        GameManager.GameMode mode = Singleton<GameManager>.Instance.CurrentMode;

        if (Singleton<GameManager>.Instance.EnableVoiceOver) {
            int index = 0;
            if (Singleton<SaveManager>.Instance.HasKey("VO_" + key)) {
                // Shares the VO_ key with PlayVoiceOver, so both methods advance the same
                // rotation.
                index = (Singleton<SaveManager>.Instance.GetInt("VO_" + key) + 1) % voVariants.Length;
            }

            Singleton<SaveManager>.Instance.SetInt("VO_" + key, index);

            // Stops every coroutine started on this manager, including an earlier voice-over. If
            // TitleMusicCoroutine is still in its first frames, it is stopped too, and its flag is
            // never raised.
            StopAllCoroutines();
            // Runs the nested coroutine inside the caller's coroutine, so the caller resumes when
            // the clip ends.
            yield return PlayVoiceOverInternal(voVariants[index]);
        }
    }

    public void PlayVoiceOver(string key, AudioClip[] voVariants) {
        if (voVariants == null || voVariants.Length == 0)
            return;

        if (Singleton<GameManager>.Instance.EnableVoiceOver) {
            int index = 0;
            if (Singleton<SaveManager>.Instance.HasKey("VO_" + key)) {
                index = (Singleton<SaveManager>.Instance.GetInt("VO_" + key) + 1) % voVariants.Length;
            }

            Singleton<SaveManager>.Instance.SetInt("VO_" + key, index);

            StopAllCoroutines();
            StartCoroutine(PlayVoiceOverInternal(voVariants[index]));
        }
    }

    // **************************************************
    // Others
    // **************************************************

    public void StopAllSounds() {
        // Music is left untouched.
        for (int i = 0; i < _SoundAudioSources.Count; i++)
            _SoundAudioSources[i].Stop();

        _VoiceOverAudioSource.Stop();
    }

    // **************************************************
    // Private methods
    // **************************************************

    private AudioSource FindAvailableSoundAudioSource() {
        // Returns the first idle source, so a finished sound's source is reused before a new one
        // is made.
        for (int i = 0; i < _SoundAudioSources.Count; i++) {
            AudioSource audioSource = _SoundAudioSources[i];
            if (audioSource.isPlaying == false)
                return audioSource;
        }

        GameObject soundSourceObj = new GameObject("Audio Source");
        // Passing false keeps the child's local transform as created rather than its world
        // position.
        soundSourceObj.transform.SetParent(this.transform, false);
        AudioSource soundSource = soundSourceObj.AddComponent<AudioSource>();
        _SoundAudioSources.Add(soundSource);

        return soundSource;
    }

    private IEnumerator PlayVoiceOverInternal(AudioClip vo) {
        if (vo) {
            _VoiceOverAudioSource.clip = vo;
            _VoiceOverAudioSource.Play();
            _VoiceOverAudioSource.volume = this.SoundVolume;

            // Ends when the clip finishes or the source is stopped, e.g. by StopAllSounds.
            while (_VoiceOverAudioSource.isPlaying) {
                yield return null;
            }
        } else {
            Debug.LogWarning("[AudioManager] Voice Over file not found.");
        }
    }

    // **************************************************
    // Events
    // **************************************************

    private void HandleLetsPlayModeChanged() {
        // The mode has already changed, so the playing clip is looked up in the opposite column.
        // First throws if it has no entry there. Play restarts the new clip from its start, at the
        // new mode's volume.
        if (_MusicAudioSource.clip && _MusicAudioSource.isPlaying) {
            MusicEntry entry = null;
            if (Singleton<GameManager>.Instance.LetsPlayMode) {
                entry =
                    _Music.First(q => q.Clip == _MusicAudioSource.clip);
                _MusicAudioSource.clip = entry.LPMClip;
                // For example, a requested 0.8 and an LPMVolume of 0.5 give a base of 0.4.
                _BaseMusicVolume = _RequestedMusicVolume * entry.LPMVolume;
            } else {
                entry =
                    _Music.First(q => q.LPMClip == _MusicAudioSource.clip);
                _MusicAudioSource.clip = entry.Clip;
                _BaseMusicVolume = _RequestedMusicVolume * entry.Volume;
            }

            _MusicAudioSource.volume = _BaseMusicVolume * MusicVolume;
            _MusicAudioSource.Play();
        }
    }

    // **************************************************
    // Coroutines
    // **************************************************

    private IEnumerator TitleMusicCoroutine() {
        // Plays without looping, so the clip ends and Update can take over.
        PlayMusic("Title", 0.8f, false);
        // The flag is raised only after three yields on Yielders.EndOfFrame, so Update starts
        // checking the title track only from then on.
        yield return Yielders.EndOfFrame;
        yield return Yielders.EndOfFrame;
        yield return Yielders.EndOfFrame;
        _PlayingTitleMusic = true;
    }
}
