using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvelin.Helpers
{
    /// <summary>
    /// A small state machine driven by Update(). A change is scheduled and applied on the next
    /// Update: exit(old) runs, then enter(new) with the scheduled data. Update may be called
    /// re-entrantly (an enter callback may schedule the next change and call Update itself).
    /// Without a pending change Update calls the state's update callback with the number of
    /// updates spent in the state so far. Scheduling the current state again re-enters it.
    /// </summary>
    public class SimpleStateMachine<TState, TData>
    {
        protected class StateCallbacks
        {
            public Action<TState, TData[]> Enter;
            public Action<int> Update;
            public Action<TState, TData[]> Exit;
        }

        public string Name;
        public bool DebugLogStateChanges;
        /// <summary>While paused Update does nothing (scheduled changes wait).</summary>
        public bool IsPaused;

        public TState State { get; protected set; }

        protected Dictionary<TState, StateCallbacks> states = new Dictionary<TState, StateCallbacks>();
        protected bool hasScheduledChange;
        protected TState scheduledState;
        protected TData[] scheduledData;
        protected int framesInState;
        protected bool hasEnteredAnyState;

        public SimpleStateMachine(string name = "")
        {
            Name = name;
        }

        public void AddState(TState state, Action<TState, TData[]> enter = null, Action<int> update = null, Action<TState, TData[]> exit = null)
        {
            states[state] = new StateCallbacks() { Enter = enter, Update = update, Exit = exit };
        }

        public bool IsState(TState state)
        {
            return EqualityComparer<TState>.Default.Equals(State, state);
        }

        /// <summary>Schedules a change for the next Update; a later schedule replaces an earlier one.</summary>
        public void ScheduleStateChange(TState state, params TData[] data)
        {
            hasScheduledChange = true;
            scheduledState = state;
            scheduledData = data;
        }

        /// <summary>Changes the state now (ignores pause).</summary>
        public void ChangeImmediately(TState state, params TData[] data)
        {
            ScheduleStateChange(state, data);
            applyScheduledChange();
        }

        public void Update()
        {
            if (IsPaused)
                return;

            if (hasScheduledChange)
            {
                applyScheduledChange();
                return;
            }

            if (states.TryGetValue(State, out var callbacks) && callbacks.Update != null)
            {
                framesInState++;
                callbacks.Update(framesInState);
            }
        }

        protected void applyScheduledChange()
        {
            var previous = State;
            var next = scheduledState;
            var data = scheduledData;
            hasScheduledChange = false;
            scheduledData = null;

            if (DebugLogStateChanges)
                Debug.Log("SimpleStateMachine " + Name + ": " + previous + " -> " + next);

            if (hasEnteredAnyState && states.TryGetValue(previous, out var previousCallbacks))
                previousCallbacks.Exit?.Invoke(next, data);

            State = next;
            hasEnteredAnyState = true;
            framesInState = 0;
            // Enter may schedule again and call Update, which applies that change right away.
            if (states.TryGetValue(next, out var nextCallbacks))
                nextCallbacks.Enter?.Invoke(previous, data);
        }
    }
}
