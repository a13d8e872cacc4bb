// Replacement for DOTween, the tweening library (DG.Tweening): linear tweens advanced by the engine stand-in's
// frame loop, each ending exactly on its target (a shake where it began) and calling OnComplete once.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate void TweenCallback();

    public class Tween
    {
        internal float elapsed, duration;
        internal Action<float> apply;
        internal TweenCallback onComplete;

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static readonly System.Random random = new System.Random();

        public static Tween To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            float from = getter();
            return Add(duration, k => setter(from + (endValue - from) * k));
        }

        /// <summary>
        /// The destroy argument is ignored and every tween is simply dropped; DOTween's own Clear
        /// with true also destroys its GameObject and resets its settings.
        /// </summary>
        public static void Clear(bool destroy = false) => tweens.Clear();

        internal static Tween Add(float duration, Action<float> apply)
        {
            var t = new Tween { duration = duration, apply = apply };
            tweens.Add(t);
            return t;
        }

        internal static float Shake(float strength, float k) => (float)(random.NextDouble() * 2 - 1) * strength * (1 - k);

        internal static void Update(float deltaTime)
        {
            foreach (var t in tweens.ToArray())
            {
                if (!tweens.Contains(t)) continue;
                t.elapsed += deltaTime;
                // Progress is linear here, so k is used directly; DOTween's default ease is
                // OutQuad, which starts fast and slows towards the end.
                float k = t.duration <= 0 ? 1 : Math.Min(1, t.elapsed / t.duration);
                t.apply(k);
                if (k < 1) continue;
                tweens.Remove(t);
                t.onComplete?.Invoke();
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            float from = target.localPosition.x;
            return DOTween.Add(duration, k => target.localPosition = new Vector3(from + (endValue - from) * k, target.localPosition.y, target.localPosition.z));
        }

        public static Tween DOMove(this Transform target, Vector3 endValue, float duration)
        {
            var from = target.position;
            return DOTween.Add(duration, k => target.position = from + (endValue - from) * k);
        }

        public static Tween DOShakePosition(this Transform target, float duration, float strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true) =>
            target.DOShakePosition(duration, new Vector3(strength, strength, strength), vibrato, randomness, snapping, fadeOut);

        public static Tween DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            // Vibrato, randomness, snapping and fadeOut are ignored: each frame draws a new random
            // offset, which shrinks linearly to zero as k reaches 1, even when fadeOut is false.
            var start = target.localPosition;
            return DOTween.Add(duration, k => target.localPosition = start + new Vector3(
                DOTween.Shake(strength.x, k), DOTween.Shake(strength.y, k), DOTween.Shake(strength.z, k)));
        }
    }
}
