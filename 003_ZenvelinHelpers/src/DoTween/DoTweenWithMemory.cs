/*
 * Pairs a DOTween tweener with a remembered value of its target. That value can later be written
 * back through the tweener's setter, on demand via Restore or automatically when the tween is
 * killed. The factory's Wrap overloads choose which value to remember: the getter's current value,
 * or the tween's endValue when fromImmediate is set. The generic Wrap must cast that endValue from
 * T2 to T1 and throws if it cannot. The IDoTweenWithMemory interface lets wrappers of different
 * value types be stored and restored together.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace Zenvelin.Helpers.DoTween
{
    public class DoTweenWithMemoryFactory
    {
        /// <summary>
        /// An is-check is used, so a mismatch or a null obj yields false and default(T) instead of
        /// an exception.
        /// </summary>
        public static bool TryCast<T>(object obj, out T result)
        {
            if (obj is T)
            {
                result = (T)obj;
                return true;
            }

            result = default(T);
            return false;
        }

        public static DOTweenWithMemory<T1, T2, TPlugOptions> Wrap<T1, T2, TPlugOptions>(TweenerCore<T1, T2, TPlugOptions> tweenerCore, bool fromImmediate = false, bool resetOnKill = false) where TPlugOptions : struct, IPlugOptions
        {
            if (fromImmediate)
            {
                if(TryCast<T1>(tweenerCore.endValue, out var endValue))
                    return new DOTweenWithMemory<T1, T2, TPlugOptions>(tweenerCore, endValue, resetOnKill);
                else
                    throw new System.Exception("DOTweenWithMemory.Wrap() can not cast from type "+typeof(T2).Name+" to "+typeof(T1).Name+" for this FROM tween. Use new DOTweenWithMemory() and DOTweenWithMemory.SetValue() instead.");
            }

            // The remembered value is whatever the target holds at the moment Wrap is called.
            return new DOTweenWithMemory<T1, T2, TPlugOptions>(tweenerCore, tweenerCore.getter.Invoke(), resetOnKill);
        }

        /// <summary>
        /// For these exact types, T1 equals T2, so endValue is used without a cast.
        /// </summary>
        public static DOTweenWithMemory<float, float, FloatOptions> Wrap(TweenerCore<float, float, FloatOptions> tweenerCore, bool fromImmediate = false, bool resetOnKill = false)
        {
            return new DOTweenWithMemory<float, float, FloatOptions>(tweenerCore, fromImmediate ? tweenerCore.endValue : tweenerCore.getter.Invoke(), resetOnKill);
        }

        public static DOTweenWithMemory<UnityEngine.Vector3, UnityEngine.Vector3, VectorOptions> Wrap(TweenerCore<UnityEngine.Vector3, UnityEngine.Vector3, VectorOptions> tweenerCore, bool fromImmediate = false, bool resetOnKill = false)
        {
            return new DOTweenWithMemory<UnityEngine.Vector3, UnityEngine.Vector3, VectorOptions>(tweenerCore, fromImmediate ? tweenerCore.endValue : tweenerCore.getter.Invoke(), resetOnKill);
        }

        public static DOTweenWithMemory<UnityEngine.Vector2, UnityEngine.Vector2, VectorOptions> Wrap(TweenerCore<UnityEngine.Vector2, UnityEngine.Vector2, VectorOptions> tweenerCore, bool fromImmediate = false, bool resetOnKill = false)
        {
            return new DOTweenWithMemory<UnityEngine.Vector2, UnityEngine.Vector2, VectorOptions>(tweenerCore, fromImmediate ? tweenerCore.endValue : tweenerCore.getter.Invoke(), resetOnKill);
        }
    }

	/// <summary>
	/// Usage: Call the DO method on DOTween like this:<br />
	/// var tweenStart = myObject.DOMove(targetPosition, durationInSec).SetEase(Ease.InOutQuad);<br />
	/// var tween = DOTween.To(tweenStart);<br />
	/// var wrapper = new DOTweenWithMemory&lt;T1, T2, TPlugOptions&gt;(tween);<br />
	/// <br />
	/// Now you can start animating back to the start position (memorized). The animation will be snappier
	/// because the original callbacks are being reused (unlike when you call .Restart(fromPlayer: false) on them).
	/// </summary>
	public class DOTweenWithMemory<T1, T2, TPlugOptions> : IDoTweenWithMemory where TPlugOptions : struct, IPlugOptions
    {
        public Tween Tween;
        /// <summary>
        /// Written back through Setter by Restore and by the kill handler; SetValue replaces it.
        /// </summary>
        public T1 MemorizedValue;
        public DOSetter<T1> Setter;
        public bool ResetOnKill;

        public DOTweenWithMemory(TweenerCore<T1, T2, TPlugOptions> tweenerCore, T1 value, bool resetOnKill = false)
        {
            // SetTween subscribes the kill handler only when resetOnKill is true, and ResetOnKill
            // must also be true for that handler to write the value.
            SetTween(tweenerCore, resetOnKill);
            ResetOnKill = resetOnKill;
            // Memorize value from getter
            MemorizedValue = value;
        }

        /// <summary>
        /// If an illegal cast exception is thrown during DOTween.To(tween) then try using SetTweener
        /// instead and cast directly. This is the recommended way for LocalEul for example.
        /// </summary>
        public void SetTween(TweenerCore<T1, T2, TPlugOptions> tweenerCore, bool resetOnKill = false)
        {
            Tween = tweenerCore;
            if (tweenerCore != null)
            {
                Setter = tweenerCore.setter;

                if (resetOnKill)
                {
                    // Removing before adding leaves a single subscription when SetTween is called
                    // again with the same tween.
                    Tween.onKill -= onKill;
                    Tween.onKill += onKill;
                }
            }
        }

		public Tween GetTween()
        {
            return Tween;
        }

        public void SetValue(T1 value)
        {
            MemorizedValue = value;
        }
        
        public void Restore(bool removeOnKillListener = true)
        {
            // The value is written whether or not the tween has played. Removing the listener
            // stops a later kill from writing it a second time.
            Setter.Invoke(MemorizedValue);
            if (removeOnKillListener)
                Tween.onKill -= onKill;
        }

        ~DOTweenWithMemory()
        {
            if(Tween != null)
                Tween.onKill -= onKill;
        }

        /// <summary>
        /// Unsubscribes itself after running, so only the first kill writes the remembered value.
        /// </summary>
        protected void onKill()
        {
            if (ResetOnKill)
            {
                Setter.Invoke(MemorizedValue);
            }
            Tween.onKill -= onKill;
        }
    }

    public interface IDoTweenWithMemory
    {
        void Restore(bool removeOnKillListener = true);
        Tween GetTween();
    }
}
