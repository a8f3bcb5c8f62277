// Stand-in for DOTween (Demigiant): the value plugins for float, Vector2, Vector3, Color and
// rotation (Quaternion driven by euler angles) tweens.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Core
{
    internal static class PluginsManager
    {
        internal static readonly TweenPlugin<float, float, FloatOptions> FloatPlugin = new TweenPlugin<float, float, FloatOptions>
        {
            toTweenValue = v => v,
            add = (a, b) => a + b,
            subtract = (a, b) => a - b,
            lerp = (s, c, f) => s + c * f,
            toTargetValue = (t, v) => t.plugOptions.snapping ? (float)Math.Round(v) : v
        };

        internal static readonly TweenPlugin<Vector2, Vector2, VectorOptions> Vector2Plugin = new TweenPlugin<Vector2, Vector2, VectorOptions>
        {
            toTweenValue = v => v,
            add = (a, b) => a + b,
            subtract = (a, b) => a - b,
            lerp = (s, c, f) => s + c * f,
            toTargetValue = (t, v) =>
            {
                if (t.plugOptions.snapping) v = new Vector2(Snap(v.x), Snap(v.y));
                AxisConstraint axis = t.plugOptions.axisConstraint;
                if (axis == AxisConstraint.None) return v;
                Vector2 current = t.getter();
                if (axis == AxisConstraint.X) current.x = v.x;
                else if (axis == AxisConstraint.Y) current.y = v.y;
                return current;
            }
        };

        internal static readonly TweenPlugin<Vector3, Vector3, VectorOptions> Vector3Plugin = new TweenPlugin<Vector3, Vector3, VectorOptions>
        {
            toTweenValue = v => v,
            add = (a, b) => a + b,
            subtract = (a, b) => a - b,
            lerp = (s, c, f) => s + c * f,
            toTargetValue = (t, v) =>
            {
                if (t.plugOptions.snapping) v = new Vector3(Snap(v.x), Snap(v.y), Snap(v.z));
                AxisConstraint axis = t.plugOptions.axisConstraint;
                if (axis == AxisConstraint.None) return v;
                Vector3 current = t.getter();
                if (axis == AxisConstraint.X) current.x = v.x;
                else if (axis == AxisConstraint.Y) current.y = v.y;
                else if (axis == AxisConstraint.Z) current.z = v.z;
                return current;
            }
        };

        internal static readonly TweenPlugin<Color, Color, ColorOptions> ColorPlugin = new TweenPlugin<Color, Color, ColorOptions>
        {
            toTweenValue = v => v,
            add = (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a),
            subtract = (a, b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a),
            lerp = (s, c, f) => new Color(s.r + c.r * f, s.g + c.g * f, s.b + c.b * f, s.a + c.a * f),
            toTargetValue = (t, v) =>
            {
                if (!t.plugOptions.alphaOnly) return v;
                Color current = t.getter();
                current.a = v.a;
                return current;
            }
        };

        /// <summary>
        /// This stub treats WorldAxisAdd and LocalAxisAdd like FastBeyond360: the change is end
        /// minus start, and each step's rotation is rebuilt from euler angles. DOTween instead adds
        /// those modes as a rotation about the world or local axes on top of the start rotation.
        /// </summary>
        internal static readonly TweenPlugin<Quaternion, Vector3, QuaternionOptions> QuaternionPlugin = new TweenPlugin<Quaternion, Vector3, QuaternionOptions>
        {
            toTweenValue = q => q.eulerAngles,
            add = (a, b) => a + b,
            subtract = (a, b) => a - b,
            lerp = (s, c, f) => s + c * f,
            toTargetValue = (t, v) => Quaternion.Euler(v),
            changeValue = t =>
            {
                if (t.plugOptions.rotateMode != RotateMode.Fast || t.isRelative) return t.endValue - t.startValue;
                // Fast: end angles brought into 0..360 and each axis turned the shortest way.
                Vector3 end = t.endValue;
                Vector3 change = new Vector3(
                    end.x > 360f ? end.x % 360f : end.x,
                    end.y > 360f ? end.y % 360f : end.y,
                    end.z > 360f ? end.z % 360f : end.z);
                change -= t.startValue;
                return new Vector3(Shortest(change.x), Shortest(change.y), Shortest(change.z));
            }
        };

        static float Snap(float v)
        {
            return (float)Math.Round(v);
        }

        static float Shortest(float angle)
        {
            float abs = Math.Abs(angle);
            if (abs > 180f) return angle > 0f ? -(360f - abs) : 360f - abs;
            return angle;
        }
    }
}
