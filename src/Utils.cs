/*
 * Holds generic helpers for the UI: coroutines that fade a widget's alpha and briefly lift a
 * transform, a null-safe Action call, bounds-safe list and array access, and shorthands for
 * transforms and widgets. A second block in PRIDALIN.DQ2 adds string formatting, running an action
 * over a sequence and mapping rarity to a label colour type, and a third in RenlaVan formats time
 * spans for countdowns. Fade and PopCR end by calling their onComplete through SafeInvoke, which
 * FlashNPopText relies on to put the label colour back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PRIDALIN.DQ2.Utils
{
    public static class Coroutines
    {
        /// <summary>
        /// Fades the widget's alpha from one value to another over time, shaped by the curve when
        /// one is given.
        /// </summary>
        public static IEnumerator Fade(UIWidget widget, float from, float to, float time, AnimationCurve curve = null, float delay = 0f, Action onComplete = null)
        {
            // Alpha jumps to from before any delay, so the widget already sits at its start value
            // while it waits.
            widget.alpha = from;
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            float elapsed = 0f;
            // A time of 0 or less skips the loop, so there is no division by zero and alpha goes
            // straight to to. Example without a curve: time 0.5 and 0.25 s elapsed gives t 0.5,
            // halfway between from and to.
            while (elapsed < time)
            {
                float t = elapsed / time;
                // Mathf.Lerp clamps its factor to 0..1, so a curve that overshoots is cut off at
                // the end values.
                widget.alpha = Mathf.Lerp(from, to, curve != null ? curve.Evaluate(t) : t);
                yield return null;
                elapsed += Time.deltaTime;
            }
            // Sets the exact end value, since the last frame of the loop stops short of t = 1.
            widget.alpha = to;
            onComplete.SafeInvoke();
        }

        /// <summary>
        /// Flashes the label yellow while it pops.
        /// </summary>
        public static void FlashNPopText(TinyLabel label, float upTime, float downTime)
        {
            // The colour before the flash is captured here and restored by PopCR's onComplete
            // after the pop.
            UILabelColorType color = label.Color;
            label.Color = UILabelColorType.Yellow;
            Game.StartCR(PopCR(label.transform, upTime, downTime, () => label.Color = color));
        }

        /// <summary>
        /// Lifts the target a little for upTime, then lets it settle back over downTime.
        /// </summary>
        public static void Pop(Transform target, float upTime, float downTime)
        {
            Game.StartCR(PopCR(target, upTime, downTime, null));
        }

        private static IEnumerator PopCR(Transform target, float upTime, float downTime, Action onComplete)
        {
            Vector3 start = target.localPosition;
            // Raises the target 2 units in local y; it stays there for upTime plus downTime, then
            // snaps back to the recorded start, overwriting any move made meanwhile.
            target.localPosition = new Vector3(start.x, start.y + 2f, start.z);
            yield return new WaitForSeconds(upTime);
            yield return new WaitForSeconds(downTime);
            target.localPosition = start;
            onComplete.SafeInvoke();
        }
    }

    public static class UtilsExtensions
    {
        public static void SafeInvoke(this Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        public static bool IndexInRange<T>(this IList<T> list, int index)
        {
            // A null list counts as out of range instead of throwing.
            return list != null && index >= 0 && index < list.Count;
        }

        public static T ClampedElement<T>(this T[] array, int index)
        {
            if (array == null || array.Length == 0)
            {
                return default(T);
            }
            // Out-of-range indexes take the nearest end: with three elements, 5 gives the last and
            // -1 the first.
            return array[Mathf.Clamp(index, 0, array.Length - 1)];
        }

        public static void SetActive(this Transform t, bool active)
        {
            t.gameObject.SetActive(active);
        }

        public static void SetX(this Transform t, float x)
        {
            // Sets the world x, unlike SetLocalY and SetLocalXY, which work in local space.
            Vector3 position = t.position;
            position.x = x;
            t.position = position;
        }

        public static void SetLocalY(this Transform t, float y)
        {
            Vector3 position = t.localPosition;
            position.y = y;
            t.localPosition = position;
        }

        public static void Show(this UIWidget widget)
        {
            widget.gameObject.SetActive(true);
        }

        public static void Hide(this UIWidget widget)
        {
            widget.gameObject.SetActive(false);
        }
    }
}

namespace PRIDALIN.DQ2
{
    public static class DQ2Extensions
    {
        public static void SetLocalXY(this Transform t, float x, float y)
        {
            // Keeps the current local z.
            t.localPosition = new Vector3(x, y, t.localPosition.z);
        }

        public static string Formatted(this string format, params object[] args)
        {
            // string.Format throws a FormatException when the format uses a placeholder index with
            // no matching argument.
            return string.Format(format, args);
        }

        public static void RunFuncOnAll<T>(this IEnumerable<T> items, Action<T> func)
        {
            foreach (T item in items)
            {
                func(item);
            }
        }

        public static UILabelColorType GetRarityColorType(this Rarity rarity)
        {
            switch (rarity)
            {
                case Rarity.Uncommon: return UILabelColorType.Green;
                case Rarity.Rare: return UILabelColorType.LightBlue;
                case Rarity.Epic: return UILabelColorType.Purple;
                case Rarity.Legendary: return UILabelColorType.Orange;
                // Common, and any other value not listed, gives White.
                default: return UILabelColorType.White;
            }
        }
    }
}

namespace RenlaVan
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Hours, minutes and seconds with two digits each, e.g. "01:02:03".
        /// </summary>
        public static string ToHMSTimeLeftString(this TimeSpan span)
        {
            // TotalHours is truncated rather than wrapped at 24, so 26 h 5 min 3 s gives
            // "26:05:03".
            return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
        }

        /// <summary>
        /// The two largest units that are not zero, e.g. "1h", "1h 30m", "2m 5s", "45s".
        /// </summary>
        public static string ToCondensedHMSLeftString(this TimeSpan span)
        {
            // Total hours folds whole days in. Only the first non-zero unit and the one after it
            // are considered, so 1 h 0 min 30 s gives "1h", and a zero span gives "0s".
            int hours = (int)span.TotalHours;
            if (hours > 0)
            {
                return span.Minutes > 0 ? hours + "h " + span.Minutes + "m" : hours + "h";
            }
            if (span.Minutes > 0)
            {
                return span.Seconds > 0 ? span.Minutes + "m " + span.Seconds + "s" : span.Minutes + "m";
            }
            return span.Seconds + "s";
        }
    }
}
