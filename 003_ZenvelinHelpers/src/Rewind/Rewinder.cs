using UnityEngine;

namespace Zenvelin
{
    /// <summary>
    /// Base of the components that take and restore the state of one part of their GameObject
    /// (transform, rigidbody...). Init finds that part; GetState returns a new record of it and
    /// SetState puts a record back. As IRewindable it takes part in RewinderUtils.
    /// </summary>
    public abstract class Rewinder : MonoBehaviour, IRewindable
    {
        protected bool initialized;

        /// <summary>
        /// Safe to call again; GetState and SetState call it when needed.
        /// </summary>
        public void Init()
        {
            if (!initialized)
            {
                initialized = true;
                init();
            }
        }

        protected virtual void init()
        {
        }

        public object GetState()
        {
            Init();
            return getState();
        }

        public void SetState(object state)
        {
            Init();
            if (state != null)
                setState(state);
        }

        protected abstract object getState();
        protected abstract void setState(object state);

        public object RewindGetState()
        {
            return GetState();
        }

        public void RewindSetState(object state)
        {
            SetState(state);
        }
    }
}
