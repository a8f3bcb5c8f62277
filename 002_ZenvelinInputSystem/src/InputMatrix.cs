namespace Zenvelin.InputSystem
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Contains listener stacks and a matrix to check for order and exclusions.
    /// 
    /// Listeners are put on a stack and the listener on top will receive input.
    /// The matrix helps with specifying how the different stacks are ordered.
    /// </summary>
    [CreateAssetMenu(fileName = "InputMatrix", menuName = "Input/InputMatrix", order = 1)]
    public class InputMatrix : ScriptableObject
    {
		/// <summary>
		/// Start size of the <see cref="currentlyActiveListeners"/> List.
		/// Depends on the max size expected.
		/// </summary>
		public const int LISTENER_START_CAPACITY = 20;

		/// <summary>
		/// Registration of listeners that implement IUiEventReceiver goes through this provider, so
		/// it must be assigned before the first Push or SetMatrix that activates such a listener.
		/// </summary>
		public UiEventCatcherProvider UiEventCatcherProvider;
        /// <summary>
        /// Both providers are dereferenced on every register and unregister, even for listeners
        /// that implement neither receiver interface.
        /// </summary>
        public KeyEventCatcherProvider KeyEventCatcherProvider;
        
        public bool DebugLog;

		/// <summary>
		/// Receives a copy of the active list, so a handler may keep or change it without affecting
		/// the matrix.
		/// </summary>
		public System.Action<List<object>> OnChanged;

		/// <summary>
		/// Keyed by the int value of the stack enum. It stays null until SetMatrix runs, and Push
		/// silently does nothing while it is null.
		/// </summary>
		[NonSerialized] protected Dictionary<int, Stack<object>> stacks = null;
		[NonSerialized] protected List<object> currentlyActiveListeners = new List<object>(LISTENER_START_CAPACITY);

		/// <summary>
		/// Each cell holds a stack id or null. Stacks found earlier in row-major order win a
		/// column, so lower rows and columns take priority.
		/// </summary>
		[NonSerialized] protected int?[,] matrix = null;

		public bool HasMatrix()
        {
			return matrix != null;
        }

		/// <summary>
		/// Generic method to push a listener to a certain position (specified by the given stack Enum varialbe) on the matrix.
		/// NOTE: The given types MUST BE enumerated and their internal value must NOT exceed an int
		/// </summary>
		/// <typeparam name="T">Any enumerated type (this must be a valid matrix)</typeparam>
		/// <param name="stack">The stack to which the given listener should be pushed. (this must be the same variable which was used to create the matrix)</param>
		/// <param name="listener">The listener which should be pushed.</param>
		public void Push<T>(T stack, object listener) where T : struct, IConvertible // ensures it's an enumerated type <T> but not enum itself
		{
			if (!typeof(T).IsEnum) 
				throw new System.ArgumentException("InputMatrix.Push(): T must be an enumerated type!");

			if (listener == null)
				throw new System.ArgumentException("InputMatrix.Push(): listener is null!");

			// Enum values that do not fit in an int make Convert.ToInt32 throw an
			// OverflowException.
			int stackIndex = Convert.ToInt32( stack );
			if (stackIndex < 0)
				throw new System.Exception("InputMatrix.Push(): stack values < 0 are no allowed (caused by " + stack.ToString() + ").");

			if (this.stacks != null)
			{
				if (this.stacks.ContainsKey(stackIndex))
				{
					// Pushing the listener that is already on top is ignored, which keeps a double
					// push from needing a double pop. The same listener may still sit lower in the
					// stack.
					if (this.stacks[stackIndex].Count == 0 || this.stacks[stackIndex].Peek() != listener)
					{
						if (DebugLog)
							Debug.Log("IM: Pushing listener '" + listener.ToString() + "' to stack '" + stack.ToString() + "' at " + Time.realtimeSinceStartup + ".");
						this.stacks[stackIndex].Push(listener);

						// The active set is recomputed after every change, so registration and the
						// enable and disable callbacks run synchronously inside Push.
						updateListeners();
					}
					else
						Debug.Log("The listener (" + listener.ToString() + ") is already at the top of the stack " + stack.ToString()+", therefore this push() request is ignored.");
				}
				else
					throw new System.Exception("InputMatrix.Push(): Stack " + stack.ToString() + " is not in the matrix. Update the matrix first.");
			}
		}

		/// <summary>
		/// Generic method to pop a listener from a certain position (specified by the given stack Enum varialbe) on the matrix.
		/// NOTE: The given types MUST BE enumerated and their internal value must NOT exceed an int
		/// </summary>
		/// <typeparam name="T">Any enumerated type (this must be a valid matrix)</typeparam>
		/// <param name="stack">The stack from which the given listener (from argument listener) should be popped (from). (this must be the same variable which was used to create the matrix)</param>
		/// <param name="listener">The listener which should be popped.</param>
		public void Pop<T>(T stack, object listener) where T : struct, IConvertible
		{
			if (!typeof(T).IsEnum)
				throw new System.ArgumentException("InputMatrix.Pop(): T must be an enumerated type");

			if (listener == null)
				throw new System.ArgumentException("InputMatrix.Pop(): listener is null!");

			int stackIndex = Convert.ToInt32(stack);
			if (stackIndex < 0)
				throw new System.Exception("InputMatrix.Pop(): stack values < 0 are no allowed (caused by stack: " + stack.ToString() + ").");

			if (this.stacks != null)
			{
				// Pops are strictly LIFO, so only the current top may be popped. Any other
				// listener throws instead of being removed from deeper in the stack.
				if (this.stacks.ContainsKey(stackIndex) && this.stacks[stackIndex].Count > 0 && this.stacks[stackIndex].Peek() == listener)
				{
					if (DebugLog)
						Debug.Log("IM: Popping listener '" + listener.ToString() + "' from stack '" + stack.ToString() + "' at " + Time.realtimeSinceStartup + ".");
					this.stacks[stackIndex].Pop();

					updateListeners();
				}
				else
					throw new System.Exception("InputMatrix.Pop(): Listener not on top of given stack ( stack: " + stack.ToString() + ", listener: " + listener.ToString() + "). " +
												"Current Top is: " + (this.stacks.ContainsKey(stackIndex) && this.stacks[stackIndex].Count>0? this.stacks[stackIndex].Peek().ToString() : "empty"));
			} else
			{
				throw new System.Exception("InputMatrix.Pop(): Stacks are null (stack: " + stack.ToString() + ", listener: " + listener.ToString() + ").");
			}
		}

		/// <summary>
		/// Generic method to peek the listener which is at top (aka active) of the specified matrix stack.
		/// NOTE: The given types MUST BE enumerated and their internal value must NOT exceed an int
		/// </summary>
		/// <typeparam name="T">Any enumerated type (this must be a valid matrix)</typeparam>
		/// <param name="stack">The stack of which the active listener should be peeked. (this must be the same variable which was used to create the matrix)</param>
		/// <returns></returns>
		public object Peek<T>(T stack) where T : struct, IConvertible
		{
			if (!typeof(T).IsEnum)
				throw new System.ArgumentException("InputMatrix: T must be an enumerated type");

			int stackIndex = Convert.ToInt32(stack);
			if (stackIndex < 0)
				throw new System.Exception("InputMatrix: stack values < 0 are no allowed (caused by " + stack.ToString() + ").");

			if (this.stacks != null)
			{
				if (this.stacks.ContainsKey(stackIndex))
				{
					if (this.stacks[stackIndex].Count > 0)
						return this.stacks[stackIndex].Peek();
					else
						return null;
				} else
					Debug.LogError("InputMatrix.Peek(): No such stack found (" + stack.ToString() + ").");
				// A stack id missing from the matrix is logged as an error rather than thrown,
				// unlike Push and Pop.
				return null;
			}
			else
				Debug.LogError("InputMatrix.Peek(): Stacks are empty!");
			return null;
		}

		/// <summary>
		/// Check if the given obj is listed on top of any stack.
		/// Normaly this would check if the listener is currently receiving Input.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public bool IsReceivingInput(object obj)
        {
			return currentlyActiveListeners != null && currentlyActiveListeners.Contains(obj); 
		}

		/// <summary>
		/// Defines a new matrix.
		/// NOTE: Use the stack enum variables as matrix indexes.
		/// </summary>
		/// <param name="matrix"></param>
		public void SetMatrix(int?[,] matrix)
		{
			// Unregister all currently active listeners.
			if (this.currentlyActiveListeners != null && this.currentlyActiveListeners.Count > 0)
			{
				// Listeners are unregistered here without OnInputDisabled, and any listeners still
				// on the old stacks are discarded.
				foreach(var listener in currentlyActiveListeners)
				{
					unregisterListener(listener);
				}
				currentlyActiveListeners.Clear();

				// The list was just cleared, so handlers always receive an empty list here.
				this.OnChanged?.Invoke(new List<object>(currentlyActiveListeners));
			}

			if (this.stacks == null)
				this.stacks = new Dictionary<int, Stack<object>>();
			else
				this.stacks.Clear();

			this.matrix = matrix;
			// A null matrix argument throws here, after the old state has already been cleared.
			if (this.matrix.GetLength(0) > 0 && this.matrix.GetLength(1) > 0)
			{
				// create stacks
				int? i;
				for (int row = 0; row < this.matrix.GetLength(0); row++)
					for (int col = 0; col < this.matrix.GetLength(1); col++)
					{
						i = this.matrix[row, col];
						// The same id may appear in several cells but gets only one stack, which
						// is shared.
						if (i != null && !stacks.ContainsKey(i.Value))
							stacks.Add(i.Value, new Stack<object>());
					}
			}
		}

		/// <summary>
		/// These buffers are reused between calls to avoid allocating on each update, so
		/// updateListeners must not be re-entered while they are in use.
		/// </summary>
		private List<object> tmpNewActiveListeners = new List<object>(LISTENER_START_CAPACITY);
		private List<int> tmpHandledStacks = new List<int>(LISTENER_START_CAPACITY);
		private List<int> tmpHandledColumns = new List<int>(LISTENER_START_CAPACITY);
		protected List<object> tmpAddedListeners = new List<object>(10);
		protected List<object> tmpRemovedListeners = new List<object>(10);

		protected void updateListeners()
        {
			bool hasChanged = false;

			// Get the list of currently active listeners
			tmpNewActiveListeners.Clear();
			// This throws if SetMatrix has not run yet, but Push only reaches here once stacks
			// exist.
			fillActiveListenersList(tmpNewActiveListeners);

			// Remove all listeners which are not in the list any more
			tmpRemovedListeners.Clear();
			foreach (var currentActiveListener in currentlyActiveListeners)
			{
				if (!tmpNewActiveListeners.Contains(currentActiveListener))
				{
					unregisterListener(currentActiveListener);
					tmpRemovedListeners.Add(currentActiveListener);
					hasChanged = true;
				}
			}

			// Add all listeners which are new
			tmpAddedListeners.Clear();
			foreach (var newListener in tmpNewActiveListeners)
			{
				if (!currentlyActiveListeners.Contains(newListener))
				{
					registerNewListener(newListener);
					tmpAddedListeners.Add(newListener);
					hasChanged = true;
				}
			}

			// transfer new listeners to currently active list
			currentlyActiveListeners.Clear();
			// The active list is replaced before any callbacks run, so IsReceivingInput already
			// shows the new state inside OnInputDisabled and OnInputEnabled.
			for (int i = 0; i < tmpNewActiveListeners.Count; i++)
				currentlyActiveListeners.Add(tmpNewActiveListeners[i]);
			tmpNewActiveListeners.Clear();

			// Notify removed listeners that they are removed
			for (int i = 0; i < tmpRemovedListeners.Count; i++)
			{
				// Disable callbacks run before enable callbacks, so an outgoing listener releases
				// its state before the incoming one claims it.
				if (tmpRemovedListeners[i] is IInputMatrixReceiver)
					(tmpRemovedListeners[i] as IInputMatrixReceiver).OnInputDisabled();
			}
			tmpRemovedListeners.Clear();

			// Notify added listeners that they are added
			for (int i = 0; i < tmpAddedListeners.Count; i++)
			{
				if (tmpAddedListeners[i] is IInputMatrixReceiver)
					(tmpAddedListeners[i] as IInputMatrixReceiver).OnInputEnabled();
			}
			tmpAddedListeners.Clear();

			if (hasChanged)
				this.OnChanged?.Invoke(new List<object>(currentlyActiveListeners));

			if (DebugLog)
				LogActiveListeners();
		}

		protected void fillActiveListenersList(List<object> outActiveListeners)
		{
			outActiveListeners.Clear();
			tmpHandledStacks.Clear();
			tmpHandledColumns.Clear();

			if (matrix.GetLength(0) > 0 && matrix.GetLength(1) > 0)
			{
				int? i;
				// push all active stacks
				for (int row = 0; row < matrix.GetLength(0); row++)
					for (int col = 0; col < matrix.GetLength(1); col++)
					{
						i = matrix[row, col];
						// Once a column has a non-empty stack, lower rows in that column are
						// skipped. For example, with [[0,1],[2,null]], stack 2 is active only
						// while stack 0 is empty.
						if (i != null && !tmpHandledColumns.Contains(col))
						{
							if (stacks[i.Value].Count > 0)
							{
								tmpHandledColumns.Add(col);

								// A stack repeated in several columns adds its top listener only
								// once.
								if (!tmpHandledStacks.Contains(i.Value))
								{
									tmpHandledStacks.Add(i.Value);
									var obj = stacks[i.Value].Peek();
									if (obj != null)
									{
										outActiveListeners.Add(obj);
									}
								}
							}
						}
					}
			}

			tmpHandledStacks.Clear();
			tmpHandledColumns.Clear();
		}

		public void LogActiveListeners()
        {
			if (currentlyActiveListeners.Count > 0)
			{
				Debug.Log("IM: Active listeners at " + Time.realtimeSinceStartup + " :");

				foreach (var listener in currentlyActiveListeners)
				{
					// Reports the first stack in matrix order whose top is this listener.
					int? stackIndex = getStackIdOfListener(listener);
					Debug.Log("  - Stack: "+(stackIndex.HasValue? stackIndex.Value.ToString() : "null")+", Listener: "+listener.ToString() + ")");
				}
			}
			else
				Debug.Log("IM: no active listeners at the moment.");
		}

		protected int? getStackIdOfListener(object listener)
        {
			if (matrix.GetLength(0) > 0 && matrix.GetLength(1) > 0)
			{
				int? i;
				for (int row = 0; row < matrix.GetLength(0); row++)
					for (int col = 0; col < matrix.GetLength(1); col++)
					{
						i = matrix[row, col];
						if (i != null)
						{
							if (stacks[i.Value].Count > 0 && stacks[i.Value].Peek() == listener)
								return i; 
						}
					}
			}
			return null;
		}

		protected void registerNewListener(object listener)
		{
			// Both providers must be set. The catcher instances are read on each call, so swapping
			// a provider's asset takes effect on the next change.
			var uiEventCatcher = this.UiEventCatcherProvider.UiEventCatcher;
			if (listener is IUiEventReceiver)
				uiEventCatcher.AddListener(listener as IUiEventReceiver);

			var keyEventCatcher = this.KeyEventCatcherProvider.KeyEventCatcher;
			if (listener is IKeyEventReceiver)
				keyEventCatcher.AddListener(listener as IKeyEventReceiver);
		}

		protected void unregisterListener(object listener)
		{
			var uiEventCatcher = this.UiEventCatcherProvider.UiEventCatcher;
			if (listener is IUiEventReceiver)
				uiEventCatcher.RemoveListener(listener as IUiEventReceiver);

			var keyEventCatcher = this.KeyEventCatcherProvider.KeyEventCatcher;
			if (listener is IKeyEventReceiver)
				keyEventCatcher.RemoveListener(listener as IKeyEventReceiver);
		}

		/// <summary>
		/// !! This is used to disable all input on the scene.
		/// It stops or resumes notifying the listeners of the <see cref="UiEventCatcher"/> and <see cref="KeyEventCatcher"/>.
		/// </summary>
		/// <param name="notifyListeners"></param>
		public void SetNotifyListeners(bool notifyListeners)
        {
			// This toggles dispatch only. Registrations stay as they are.
			this.UiEventCatcherProvider.UiEventCatcher.NotifyListeners = notifyListeners;
			this.KeyEventCatcherProvider.KeyEventCatcher.NotifyListeners = notifyListeners;
		}

		public bool IsNotifyListenersEnabled()
        {
			return this.UiEventCatcherProvider.UiEventCatcher.NotifyListeners && this.KeyEventCatcherProvider.KeyEventCatcher.NotifyListeners;
		}

		/// <summary>
		/// Return the amount of <see cref="IUiEventReceiver"/> and <see cref="IKeyEventReceiver"/>
		/// currently registered to the <see cref="UiEventCatcher"/> and <see cref="KeyEventCatcher"/>.
		/// </summary>
		/// <returns></returns>
		public int CountListeners()
        {
			return this.UiEventCatcherProvider.UiEventCatcher.CountListeners() + this.KeyEventCatcherProvider.KeyEventCatcher.CountListeners();
		}

		/// <summary>
		/// Return the amount of <see cref="IUiEventReceiver"/> currently registered to the <see cref="UiEventCatcher"/>.
		/// </summary>
		/// <returns></returns>
		public int CountUiEventListeners()
		{
			return this.UiEventCatcherProvider.UiEventCatcher.CountListeners();
		}

		/// <summary>
		/// Return the amount of <see cref="IKeyEventReceiver"/> currently registered to the <see cref="KeyEventCatcher"/>.
		/// </summary>
		/// <returns></returns>
		public int CountKeyEventListeners()
		{
			return this.KeyEventCatcherProvider.KeyEventCatcher.CountListeners();
		}
	}
}
