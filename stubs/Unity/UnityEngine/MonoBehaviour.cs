// Stand-in for UnityEngine.MonoBehaviour: coroutines and Invoke; the messages themselves
// (Awake, OnEnable, Start, Update, ...) are sent by the EngineLoop.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        public bool useGUILayout { get; set; } = true;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new System.NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var result = EngineLoop.Invoke(this, methodName, value) as IEnumerator;
            return result == null ? null : StartCoroutine(result);
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) Coroutines.Stop(routine); }
        public void StopCoroutine(IEnumerator routine) { if (routine != null) Coroutines.Stop(this, routine); }
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => StartCoroutine(InvokeLater(methodName, time, -1f));
        public void InvokeRepeating(string methodName, float time, float repeatRate) => StartCoroutine(InvokeLater(methodName, time, repeatRate));
        public void CancelInvoke() => StopAllCoroutines();
        IEnumerator InvokeLater(string methodName, float time, float repeat)
        {
            if (time > 0f) yield return new WaitForSeconds(time);
            do
            {
                EngineLoop.Invoke(this, methodName, null);
                if (repeat >= 0f) yield return new WaitForSeconds(repeat);
            } while (repeat >= 0f);
        }

        public static void print(object message) => Debug.Log(message);
    }
}
