/*
 * Tracks a one-way finished state and a closed flag for a tree of gates. CreateChild makes a child
 * that shares the parent's lock object and copies its closed flag; Close assigns the flag and then
 * calls Close on each child. Finish acts only while finished is false: it passes the event to a
 * helper and hands raising Changed to a separate thread. The Wait overloads block on the event.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace App.Markers {
	internal class WaitGate {
		private object syncRoot;

		private bool closed;

		private ManualResetEvent finishedEvent;

		private bool finished;

		private List<WaitGate> children;

		private Action<WaitGate> changed;

		public WaitGate() {
			syncRoot = new object();
			finishedEvent = new ManualResetEvent(IntValues.Get(724) != 0);
			children = new List<WaitGate>();
		}

		public bool IsClosed => closed;

		public void Close() {
			bool lockTaken = IntValues.Get(672) != 0;
			object obj = default(object);
			try {
				int index;
				
				MonitorGate.Invoke(obj = syncRoot, ref lockTaken);
				closed = IntValues.Get(676) != 0;
				// Walks the children list by index, from a configured start with a configured
				// step, calling Close on each child, which in turn reaches that child's own
				// children.
				index = IntValues.Get(680);
				while (index < ThermalMarker.Call(children))
				{
					StaticHolder91.Call(children, index).Close();
					index += IntValues.Get(684);
				}
			}
			finally
			{
				if (lockTaken)
				{
					ConfigToken.Invoke(obj);
				}
			}
		}

		public bool IsFinished
		{
			get
			{
				bool lockTaken = IntValues.Get(688) != 0;
				object obj = default(object);
				bool result;
				try
				{
					MonitorGate.Invoke(obj = syncRoot, ref lockTaken);
					result = finished;
				}
				finally
				{
					if (lockTaken)
					{
						ConfigToken.Invoke(obj);
					}
				}
				return result;
			}
		}

		public void Finish() {
			bool lockTaken = IntValues.Get(700) != 0;
			object obj = default(object);
			try
			{
				MonitorGate.Invoke(obj = syncRoot, ref lockTaken);
				// Once finished holds true, later Finish calls skip both the event helper and the
				// Changed raise.
				if (!finished)
				{

					finished = IntValues.Get(704) != 0;
					ClipMarker.Call(finishedEvent);
					RaiseChangedAsync();
				}
			}
			finally
			{
				if (lockTaken)
				{
					ConfigToken.Invoke(obj);
				}
			}
		}

		public void Wait()
		{
			StaticHolder62.Call(finishedEvent);
		}

		public bool Wait(int timeoutMilliseconds)
		{
			return TangentMarker.Call(finishedEvent, timeoutMilliseconds, IntValues.Get(708) != 0);
		}

		public bool Wait(TimeSpan timeout)
		{
			return StaticHolder101.Call(finishedEvent, timeout, IntValues.Get(712) != 0);
		}

		public WaitGate CreateChild() {
			bool lockTaken = IntValues.Get(716) != 0;
			object obj = default(object);
			WaitGate result;
			try
			{
				MonitorGate.Invoke(obj = syncRoot, ref lockTaken);
				WaitGate child = new WaitGate();
				// Parent and children lock on the same object, so the nested Close calls take the
				// lock the caller already holds.
				child.syncRoot = syncRoot;
				// The child starts with the parent's current closed state; a later Close on the
				// parent reaches it through the children list.
				child.closed = closed;
				ListAdder.Call(children, child);
				result = child;
			}
			finally
			{
				if (lockTaken)
				{
					ConfigToken.Invoke(obj);
				}
			}
			return result;
		}

		/// <summary>
		/// Subscriptions are combined with a compare-exchange retry loop rather than syncRoot; if
		/// another thread swapped the delegate between the read and the exchange, the loop retries
		/// with the newer value.
		/// </summary>
		public event Action<WaitGate> Changed {
			add {
				Action<WaitGate> action = changed;
				Action<WaitGate> action2;
				do {
					action2 = action;
					Action<WaitGate> value2 = ActionCasts.Cast(StaticHolder21.Invoke(action2, value));
					action = Interlocked.CompareExchange(ref changed, value2, action2);
				}
				while ((object)action != action2);
			}
			remove {
				Action<WaitGate> action = changed;
				Action<WaitGate> action2;
				do {
					action2 = action;
					Action<WaitGate> value2 = ActionCasts.Cast(DelegateRemover.Invoke(action2, value));
					action = Interlocked.CompareExchange(ref changed, value2, action2);
				}
				while ((object)action != action2);
			}
		}

		private void OnChanged() {
			// Copying to a local before the null check stops a concurrent unsubscribe from
			// emptying the field between the check and the call.
			Action<WaitGate> action = changed;
			if (action != null) {
				DelegateInvoker.Call(action, this);
			}
		}

		private void RaiseChangedAsync() {
			// OnChanged reads the delegate without taking syncRoot, so subscribers do not run
			// under the gate's lock even though Finish calls this while holding it.
			Thread thread = StaticHolder93.Invoke(new ThreadStart(OnChanged)); //produce event on different thread
			StaticHolder90.Call(thread, IntValues.Get(720) != 0); 
			ViewMarker.Call(thread);
		}
	}
}
