// Stand-in for the engine's built-in components and assets the game uses: AudioSource/AudioClip
// (a clip plays for its length), Animation (a clip plays for its length), Camera, SpriteRenderer,
// Sprite, Texture, CanvasGroup. Nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        float _StartedAt = float.NaN, _PausedFor, _OneShotsUntil = float.NegativeInfinity;
        bool _Paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        /// <summary>Plays while its clip has time left (a looping one until stopped), or a one-shot does.</summary>
        public bool isPlaying
        {
            get
            {
                if (Time.time < _OneShotsUntil) return true;
                if (float.IsNaN(_StartedAt) || _Paused || clip == null) return false;
                return loop || Time.time - _StartedAt < clip.length;
            }
        }

        public void Play() { _StartedAt = Time.time; _Paused = false; }
        public void Stop() { _StartedAt = float.NaN; _Paused = false; _OneShotsUntil = float.NegativeInfinity; }

        public void Pause()
        {
            if (!isPlaying) return;
            _Paused = true;
            _PausedFor = Time.time - _StartedAt;
        }

        public void UnPause()
        {
            if (!_Paused) return;
            _Paused = false;
            _StartedAt = Time.time - _PausedFor;
        }

        /// <summary>Plays the clip beside the source's own, for the clip's length.</summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot != null) _OneShotsUntil = Math.Max(_OneShotsUntil, Time.time + oneShot.length);
        }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationClip> _Clips = new Dictionary<string, AnimationClip>();
        float _StartedAt = float.NaN;
        AnimationClip _Playing;

        public AnimationClip clip { get; set; }

        public void AddClip(AnimationClip animationClip, string clipName) => _Clips[clipName] = animationClip;

        public bool isPlaying => _Playing != null && Time.time - _StartedAt < _Playing.length;

        public bool Play() => Start(clip);

        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer) =>
            _Clips.TryGetValue(animation, out var named) && Start(named);

        bool Start(AnimationClip toPlay)
        {
            if (toPlay == null) return false;
            _Playing = toPlay;
            _StartedAt = Time.time;
            return true;
        }

        public void Stop() => _Playing = null;
        public void Rewind() { if (_Playing != null) _StartedAt = Time.time; }
    }

    public class Camera : Behaviour
    {
        public Color backgroundColor { get; set; }
        public float orthographicSize { get; set; } = 5f;
    }

    public class Sprite : Object { }

    public class Texture : Object { }

    public class SpriteRenderer : Component
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }

    public class TouchScreenKeyboard { }
}

// Namespaces the game's code only imports: one internal marker type each makes them exist.
namespace UnityEngine.Audio { internal static class Namespace { } }
namespace UnityEngine.SocialPlatforms { internal static class Namespace { } }
namespace UnityEngine.CFU { internal static class Namespace { } }
namespace MLibrary { internal static class Namespace { } }
namespace FenvoMex { internal static class Namespace { } }
namespace InControl { internal static class Namespace { } }
namespace DG.Tweening.Plugins.Options { internal static class Namespace { } }
