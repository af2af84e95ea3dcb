// Stand-in for the DOTween tweening library: tweens interpolate over engine time with the eases the
// game names, with delays, loops (Yoyo), speed-based duration, OnComplete and kills. Values are
// captured when a tween starts (after its delay), as the library does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only these eases exist here, and Evaluate gives every one it does not list OutQuad; DOTween
    /// defines many more.
    /// </summary>
    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, InExpo }
    public enum LoopType { Restart, Yoyo }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal object Target;
        internal float Duration, Delay, Elapsed;
        internal Ease EaseType = Ease.OutQuad;
        internal int Loops = 1;
        internal LoopType LoopKind;
        internal bool SpeedBased, Started, Killed, Complete;
        internal TweenCallback Completed;

        public bool IsActive() => !Killed && !Complete;

        public void Kill(bool complete = false)
        {
            if (Killed) return;
            if (complete && !Complete) { Apply(Loops < 0 ? 1 : FinalT()); Finish(); }
            Killed = true;
        }

        public CustomYieldInstruction WaitForCompletion() => new WaitForTween(this);

        float FinalT() => LoopKind == LoopType.Yoyo && Loops % 2 == 0 ? 0 : 1;

        internal abstract void Begin();
        internal abstract void Apply(float easedT);

        internal void Update(float deltaTime)
        {
            if (Killed || Complete) return;
            if (Target is UnityEngine.Object o && !o) { Killed = true; return; }
            Elapsed += deltaTime;
            if (Elapsed < Delay) return;
            if (!Started) { Started = true; Begin(); }
            float time = Elapsed - Delay;
            if (Duration <= 0) { Apply(1); Finish(); return; }
            int loop = (int)(time / Duration);
            if (Loops >= 0 && loop >= Loops) { Apply(FinalT()); Finish(); return; }
            float t = (time - loop * Duration) / Duration;
            if (LoopKind == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
            Apply(Evaluate(EaseType, t));
        }

        void Finish()
        {
            Complete = true;
            Completed?.Invoke();
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.InExpo: return t == 0 ? 0 : (float)Math.Pow(2, 10 * (t - 1));
                default: return 1 - (1 - t) * (1 - t);
            }
        }

        sealed class WaitForTween : CustomYieldInstruction
        {
            readonly Tween _Tween;
            public WaitForTween(Tween tween) { _Tween = tween; }
            public override bool keepWaiting => _Tween.IsActive();
        }
    }

    /// <summary>A tween of a vector of floats between a start read when it begins and an end.</summary>
    public class Tweener : Tween
    {
        readonly Func<float[]> _Get;
        readonly Action<float[]> _Set;
        readonly Func<float[], float[]> _End;
        readonly Func<float[], float[], float, float[]> _Curve;
        float[] _From, _To;

        internal Tweener(object target, Func<float[]> get, Action<float[]> set, Func<float[], float[]> end, float duration,
            Func<float[], float[], float, float[]> curve = null)
        {
            Target = target;
            _Get = get;
            _Set = set;
            _End = end;
            _Curve = curve;
            Duration = duration;
            DOTween.Active.Add(this);
        }

        internal override void Begin()
        {
            _From = _Get();
            _To = _End(_From);
            if (SpeedBased)
            {
                double distance = Math.Sqrt(_From.Zip(_To, (a, b) => (b - a) * (b - a)).Sum());
                Duration = Duration > 0 ? (float)(distance / Duration) : 0;
            }
        }

        internal override void Apply(float t)
        {
            if (_From == null) Begin();
            _Set(_Curve != null ? _Curve(_From, _To, t) : _From.Zip(_To, (a, b) => a + (b - a) * t).ToArray());
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Active = new List<Tween>();

        static DOTween() { Engine.AfterUpdate += Update; }

        static void Update()
        {
            foreach (var tween in Active.ToList()) tween.Update(Time.deltaTime);
            Active.RemoveAll(t => !t.IsActive());
        }

        /// <summary>
        /// This matches only the target, because these tweens carry no id; DOTween's Kill also
        /// matches ids.
        /// </summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            var killed = Active.Where(t => Equals(t.Target, targetOrId) && t.IsActive()).ToList();
            killed.ForEach(t => t.Kill(complete));
            return killed.Count;
        }

        public static int KillAll(bool complete = false)
        {
            var killed = Active.Where(t => t.IsActive()).ToList();
            killed.ForEach(t => t.Kill(complete));
            return killed.Count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.EaseType = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.Delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.Loops = loops; t.LoopKind = loopType; return t; }
        public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween { t.SpeedBased = isSpeedBased; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.Completed = action; return t; }
    }

    /// <summary>The shortcut methods the game calls on engine objects.</summary>
    public static class ShortcutExtensions
    {
        static float[] V(Vector3 v) => new[] { v.x, v.y, v.z };
        static Vector3 V3(float[] a) => new Vector3(a[0], a[1], a[2]);
        static float[] C(Color c) => new[] { c.r, c.g, c.b, c.a };
        static Color Col(float[] a) => new Color(a[0], a[1], a[2], a[3]);
        static Func<float[], float[]> To(float[] end) => _ => end;

        static Tweener Fade(object target, Func<Color> get, Action<Color> set, float endValue, float duration) =>
            new Tweener(target, () => C(get()), a => set(Col(a)), from => new[] { from[0], from[1], from[2], endValue }, duration);

        public static Tweener DOFade(this Graphic target, float endValue, float duration) =>
            Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration) =>
            Fade(target, () => target.color, c => target.color = c, endValue, duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new Tweener(target, () => new[] { target.alpha }, a => target.alpha = a[0], To(new[] { endValue }), duration);

        public static Tweener DOFade(this AudioSource target, float endValue, float duration) =>
            new Tweener(target, () => new[] { target.volume }, a => target.volume = a[0], To(new[] { endValue }), duration);

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration) =>
            new Tweener(target, () => new[] { target.orthographicSize }, a => target.orthographicSize = a[0], To(new[] { endValue }), duration);

        public static Tweener DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, () => V(target.localScale), a => target.localScale = V3(a), To(V(endValue)), duration);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration) =>
            new Tweener(target, () => V(target.localPosition), a => target.localPosition = V3(a),
                from => new[] { from[0], endValue, from[2] }, duration);

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            new Tweener(target, () => new[] { target.anchoredPosition.x, target.anchoredPosition.y },
                a => target.anchoredPosition = new Vector2(a[0], a[1]), To(new[] { endValue.x, endValue.y }), duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) =>
            new Tweener(target, () => new[] { target.anchoredPosition.y },
                a => target.anchoredPosition = new Vector2(target.anchoredPosition.x, a[0]), To(new[] { endValue }), duration);

        /// <summary>Rotates through Euler angles: to them by the shortest way, or by them (LocalAxisAdd).</summary>
        static Tweener Rotate(Transform target, Vector3 endValue, float duration, RotateMode mode) =>
            new Tweener(target, () => V(target.localEulerAngles), a => target.localRotation = Quaternion.Euler(V3(a)),
                from => mode == RotateMode.LocalAxisAdd
                    ? from.Zip(V(endValue), (f, e) => f + e).ToArray()
                    : from.Zip(V(endValue), (f, e) => f + (float)(Math.IEEERemainder(e - f, 360))).ToArray(), duration);

        /// <summary>
        /// In this stub, FastBeyond360 and WorldAxisAdd take the shortest way as Fast does, and
        /// DORotate turns the local rotation. In DOTween, FastBeyond360 goes past 360, WorldAxisAdd
        /// adds in world space, and DORotate sets the world rotation.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, endValue, duration, mode);

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            Rotate(target, endValue, duration, mode);

        /// <summary>Swings the scale out by the punch and back, settling where it began.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) =>
            new Tweener(target, () => V(target.localScale), a => target.localScale = V3(a), from => from, duration,
                (from, _, t) => from.Zip(V(punch), (f, p) => f + p * (float)Math.Sin(t * Math.PI * vibrato) * (1 - t)).ToArray())
                .SetEase(Ease.Linear);

        /// <summary>Shakes the rotation randomly within the strength, settling where it began.</summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10) =>
            new Tweener(target, () => V(target.localEulerAngles), a => target.localRotation = Quaternion.Euler(V3(a)), from => from, duration,
                (from, _, t) => t >= 1 ? from : from.Zip(V(strength), (f, s) => f + s * UnityEngine.Random.Range(-1f, 1f) * (1 - t)).ToArray())
                .SetEase(Ease.Linear);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
