// Job 17: AudioManager's music (volumes, Let's Play), the title music then its loop, sounds by ID
// through a growing pool, variants that rotate and are saved, voice-overs waited or not, stop all.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class AudioTests
{
    static bool Near(float expected, float actual) => System.Math.Abs(expected - actual) < 1e-4f;

    [Fact]
    public void MusicPlaysItsEntryAtTheSetVolumesFollowsLetsPlayAndTheTitleGoesOverToItsLoop()
    {
        Kit.Quiet();
        var audio = AudioManager.Instance;
        var music = Kit.Music;
        var entries = Kit.Get<AudioManager.MusicEntry[]>(audio, "_Music");
        var theme = entries.First(e => e.ID == "BM_Theme");
        var title = entries.First(e => e.ID == "Title");
        var settings = SettingsController.Instance;
        float musicVolume = audio.MusicVolume;
        bool letsPlay = GameManager.Instance.LetsPlayMode;
        try
        {
            // The setting is a toggle's handler: it is only called with a change.
            if (letsPlay) settings.SetLetsPlayModeSetting(false);
            (theme.Volume, theme.LPMVolume, title.Clip.length) = (0.5f, 0.25f, 1f);
            audio.MusicVolume = 0.5f;
            audio.PlayMusic("BM_Theme", 0.8f);
            Assert.True(music.clip == theme.Clip && music.loop && music.isPlaying && Near(0.2f, music.volume));
            audio.MusicVolume = 1f;
            Assert.True(Near(0.4f, music.volume));
            // The setting switches the playing music to its Let's Play clip.
            settings.SetLetsPlayModeSetting(true);
            Assert.True(music.clip == theme.LPMClip && music.isPlaying);
            audio.PlayMusic("BM_Theme", 0.8f);
            Assert.True(Near(0.2f, music.volume)); // 0.8 * LPMVolume
            settings.SetLetsPlayModeSetting(false);
            Assert.True(music.clip == theme.Clip);

            audio.PlayTitleMusic();
            Assert.True(music.clip == title.Clip && !music.loop && Near(0.8f, music.volume));
            Kit.Run(0.9f);
            Assert.True(music.clip == title.Clip);
            Kit.Run(0.2f);
            Assert.True(music.clip.name == "InactiveUsers" && music.loop && music.isPlaying);
            // Stopped before it ends, the title does not go over to the loop.
            audio.PlayTitleMusic();
            audio.StopTitleMusic();
            Kit.Run(1.2f);
            Assert.True(music.clip == title.Clip && !music.isPlaying);
        }
        finally
        {
            (theme.Volume, theme.LPMVolume, title.Clip.length) = (1f, 1f, 0f);
            audio.MusicVolume = musicVolume;
            if (GameManager.Instance.LetsPlayMode != letsPlay) settings.SetLetsPlayModeSetting(letsPlay);
        }
    }

    [Fact]
    public void SoundsAndVoiceOversPlayThroughTheirSourcesAndRotateTheirSavedVariants()
    {
        Kit.Quiet();
        var audio = AudioManager.Instance;
        var gm = GameManager.Instance;
        var save = SaveManager.Instance;
        var pool = Kit.Get<List<AudioSource>>(audio, "_SoundAudioSources");
        var vo = audio.VOAudioSource;
        var (table, soundVolume, voiceOver) = (Kit.Get<AudioManager.AudioEntry[]>(audio, "_SFX"), audio.SoundVolume, gm.EnableVoiceOver);
        var bell = Kit.Clip("Bell", 1f);
        var logged = new List<string>();
        Application.LogCallback log = (message, stack, type) => logged.Add(message);
        Application.logMessageReceived += log;
        try
        {
            // The scene's table holds each sound the code plays by name alone.
            foreach (string name in new[] { "TVStatic", "Bell", "Register", "Decoy", "Buzzer" }) audio.PlaySound(name);
            Assert.Empty(logged);
            Kit.Put(audio, "_SFX", new[] { new AudioManager.AudioEntry { ID = "Bell", Clip = bell, Volume = 0.5f }, new AudioManager.AudioEntry { ID = "Blank" } });
            audio.SoundVolume = 0.8f;
            audio.StopAllSounds();
            // By ID through the PlaySound helper; sources are reused once idle, else the pool grows.
            var helper = Kit.Add<PlaySound>();
            helper.Play("Bell");
            var first = pool.Single(s => s.isPlaying);
            Assert.True(first.clip == bell && Near(0.4f, first.volume));
            int size = pool.Count;
            Kit.Run(1.05f);
            Assert.Same(pool.First(), audio.PlaySound(bell));
            Assert.Equal(size, pool.Count);
            for (int i = 0; i < size; i++) audio.PlaySound(bell);
            Assert.True(pool.Count == size + 1 && pool.Last().transform.parent == audio.transform);

            // Without a clip in the table, the sound is looked for under Resources/Audio/Sounds.
            audio.StopAllSounds();
            audio.PlaySound("Blank");
            audio.PlaySound("NoSuchSound");
            Assert.Contains("[AudioManager] Sound file not found [Blank].", logged);
            Assert.Contains("[AudioManager] Sound file not found [NoSuchSound].", logged);
            Assert.DoesNotContain(pool, s => s.isPlaying);

            var variants = new[] { Kit.Clip("a"), Kit.Clip("b"), Kit.Clip("c") };
            var played = new List<string>();
            for (int i = 0; i < 4; i++)
            {
                audio.PlaySound("TestClink", variants);
                played.Add(pool.First().clip.name + save.GetInt("SFX_TestClink"));
            }
            Assert.Equal(new[] { "a0", "b1", "c2", "a0" }, played);

            // Voice-overs: the next variant each time; a caller can wait for the line to end.
            gm.EnableVoiceOver = true;
            var lines = new[] { Kit.Clip("line 1", 1f), Kit.Clip("line 2", 1f) };
            audio.PlayVoiceOver("TestLine", lines);
            Assert.True(vo.clip == lines[0] && vo.isPlaying && Near(0.8f, vo.volume));
            float start = Time.time, waited = -1;
            IEnumerator Caller() { yield return audio.PlayVoiceOverAndWait("TestLine", lines); waited = Time.time; }
            var caller = Kit.Add<RoutineHost>();
            caller.StartCoroutine(Caller());
            Assert.True(vo.clip == lines[1] && vo.isPlaying);
            World.RunUntil(() => waited >= 0, 2f, "the voice-over to end");
            Assert.InRange(waited - start, 1f, 1.1f);
            Assert.Equal(1, save.GetInt("VO_TestLine"));
            gm.EnableVoiceOver = false;
            audio.PlayVoiceOver("TestLine", lines);
            Assert.True(!vo.isPlaying && save.GetInt("VO_TestLine") == 1);

            // StopAllSounds stops the sounds and the voice-over, not the music.
            gm.EnableVoiceOver = true;
            audio.PlayVoiceOver("TestLine", lines);
            audio.PlaySound(bell);
            audio.PlayMusic("BM_Theme");
            audio.StopAllSounds();
            Assert.False(vo.isPlaying || pool.Any(s => s.isPlaying));
            Assert.True(audio.IsMusicPlaying);
            Kit.Destroy(helper, caller);
        }
        finally
        {
            Application.logMessageReceived -= log;
            Kit.Put(audio, "_SFX", table);
            (audio.SoundVolume, gm.EnableVoiceOver) = (soundVolume, voiceOver);
            save.DeleteKey("SFX_TestClink");
            save.DeleteKey("VO_TestLine");
            audio.StopAllSounds();
        }
    }
}
