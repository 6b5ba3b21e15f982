// Working replacement for the DOTween calls the scripts make (DG.Tweening): real tweens advanced
// once a frame by the stand-in's player loop. A tween whose target is destroyed is dropped without
// callbacks, as DOTween's safe mode does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Linear, OutQuad }
    public enum LoopType { Restart, Yoyo }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Full3D }

    public abstract class Tween
    {
        internal UnityEngine.Object target;
        internal float duration, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onUpdate, onComplete;

        internal abstract void Apply(float t);

        /// <summary>Advances by dt; true when the tween has ended.</summary>
        internal bool Advance(float dt)
        {
            elapsed += dt;
            bool end = loops >= 0 && elapsed >= duration * loops;
            float total = end ? duration * loops : elapsed;
            int loop = duration <= 0 ? 0 : (int)(total / duration);
            float t = duration <= 0 ? 1 : total / duration - loop;
            if (end && t == 0 && loop > 0) { loop--; t = 1; }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
            Apply(ease == Ease.Linear ? t : t * (2 - t));
            onUpdate?.Invoke();
            if (end) onComplete?.Invoke();
            return end;
        }
    }

    public class Tweener : Tween
    {
        internal Action<Vector3> setter;
        internal Vector3 start, end;
        internal override void Apply(float t) => setter(start + (end - start) * t);

        public Tweener From(Vector3 fromValue)
        {
            start = fromValue;
            setter(fromValue);
            return this;
        }
    }

    public class PathTweener : Tween
    {
        internal Transform transform;
        internal Vector3[] points;
        internal Vector3? lookAt;

        /// <summary>A Catmull-Rom curve through the points, one equal share of time per segment.</summary>
        internal override void Apply(float t)
        {
            int n = points.Length - 1;
            float u = Mathf.Clamp01(t) * n;
            int i = Math.Min((int)u, n - 1);
            float s = u - i;
            Vector3 P(int k) => points[Math.Clamp(k, 0, n)];
            Vector3 p0 = P(i - 1), p1 = P(i), p2 = P(i + 1), p3 = P(i + 2);
            transform.position = 0.5f * (2 * p1 + (p2 - p0) * s + (2 * p0 - 5 * p1 + 4 * p2 - p3) * (s * s) + (3 * p1 - p0 - 3 * p2 + p3) * (s * s * s));
            if (lookAt is Vector3 l && (l - transform.position).sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.LookRotation(l - transform.position);
        }

        public PathTweener SetLookAt(Vector3 lookAtPosition)
        {
            lookAt = lookAtPosition;
            return this;
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> tweens = new();
        internal static T Add<T>(T t) where T : Tween { tweens.Add(t); return t; }

        internal static void Update(float dt)
        {
            foreach (var t in tweens.ToList())
            {
                if (t.target == null) { tweens.Remove(t); continue; }
                bool ended;
                try { ended = t.Advance(dt); }
                catch (Exception e) { Console.Error.WriteLine(e); ended = true; }
                if (ended) tweens.Remove(t);
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Add(new Tweener
            {
                target = target, duration = duration, start = target.localScale, end = endValue,
                setter = v => target.localScale = v,
            });

        /// <summary>
        /// pathType and pathMode are ignored, so PathTweener always follows a Catmull-Rom curve,
        /// even for PathType.Linear, which DOTween moves along in straight segments.
        /// </summary>
        public static PathTweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D) =>
            DOTween.Add(new PathTweener
            {
                target = target, transform = target, duration = duration,
                points = new[] { target.position }.Concat(path).ToArray(),
            });
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loops = loops; t.loopType = loopType; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
