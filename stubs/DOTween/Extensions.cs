// Stand-in for DOTween's settings and shortcut extensions (DG.Tweening), written for the scripts
// under src/: chained settings on any tween, and the shortcuts that tween a transform, a camera,
// a RectTransform or a UI graphic. Not the library's code.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.m_Delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.m_Ease = ease; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.m_AutoKill = autoKillOnCompletion; return t; }
        public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.m_OnPlay = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.m_OnComplete = action; return t; }
    }

    public static class ShortcutExtensions
    {
        /// <summary>Kills the running tweens on this target where they are; returns how many.</summary>
        public static int DOKill(this Component target) { return DOTween.Kill(target); }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(Tweener.Of(target, () => target.position, v => target.position = v, endValue, duration, Vector3.LerpUnclamped));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.Add(Tweener.Of(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Vector3.LerpUnclamped));
        }

        /// <summary>Tweens only the local y; x and z stay as they are at each step.</summary>
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return DOTween.Add(Tweener.Of(target, () => target.localPosition.y, y =>
            {
                var p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            }, endValue, duration, Mathf.LerpUnclamped));
        }

        /// <summary>Moves to endValue with numJumps arcs of height jumpPower added on the world up axis.</summary>
        public static Tweener DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
        {
            return DOTween.Add(Tweener.Of(target, () => target.position, v => target.position = v, endValue, duration,
                (a, b, u) => Vector3.LerpUnclamped(a, b, u) + Vector3.up * (jumpPower * Mathf.Abs(Mathf.Sin(Mathf.PI * numJumps * u)))));
        }

        /// <summary>
        /// Shakes the camera's local position in its x/y plane: about vibrato shakes a second, each an
        /// offset of the strength (shrinking to nothing with fadeOut) turned half round plus up to
        /// randomness degrees from the last; it ends back where it started.
        /// </summary>
        public static Tweener DOShakePosition(this Camera target, float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            var t = target.transform;
            var start = Vector3.zero;
            Vector3[] path = null;
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                start = t.localPosition;
                path = ShakePath(duration, strength, vibrato, randomness, fadeOut);
            }, u =>
            {
                float f = u * (path.Length - 1);
                int i = Mathf.Min(Mathf.FloorToInt(f), path.Length - 2);
                t.localPosition = start + Vector3.LerpUnclamped(path[i], path[i + 1], f - i);
            }));
        }

        static Vector3[] ShakePath(float duration, float strength, int vibrato, float randomness, bool fadeOut)
        {
            int count = Mathf.Max(2, Mathf.RoundToInt(vibrato * duration));
            var path = new Vector3[count + 1];
            float angle = Random.Range(0f, 360f);
            for (int i = 1; i < count; i++)
            {
                float length = fadeOut ? strength * (count - i) / count : strength;
                path[i] = new Vector3(Mathf.Cos(angle * Mathf.Deg2Rad), Mathf.Sin(angle * Mathf.Deg2Rad), 0f) * length;
                angle += 180f + Random.Range(-randomness, randomness);
            }
            return path;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Add(Tweener.Of(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, Vector2.LerpUnclamped));
        }

        /// <summary>Tweens the graphic's colour alpha; its r, g and b stay as they are at each step.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Add(Tweener.Of(target, () => target.color.a, a =>
            {
                var c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, Mathf.LerpUnclamped));
        }
    }
}
