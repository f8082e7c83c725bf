/*
 * Keeps a flag and a ManualResetEvent behind one lock object. The IsSignaled setter stores the
 * flag and passes the event to one of two helpers, depending on the new value. The Wait overloads
 * block on the event, and the WaitWhileSignaled overloads wait only when the flag reads true.
 */
using System;
using System.Threading;

namespace App.Markers {
	internal class SignalGate {
		private object syncRoot;

		private bool signaled;

		private ManualResetEvent signalEvent;

		public SignalGate() {
			syncRoot = new object();
			signalEvent = new ManualResetEvent(IntValues.Get(752) != 0);
		}

		public bool IsSignaled {
			get {
				bool lockTaken = IntValues.Get(728) != 0;
				object obj = default(object);
				bool result;
				try {
					MonitorGate.Invoke(obj = syncRoot, ref lockTaken);
					result = signaled;
				} finally {
					if (lockTaken) {
						ConfigToken.Invoke(obj);
					}
				}
				return result;
			}
			// Storing the flag and calling the event helper inside one lock stops concurrent
			// setters from interleaving, so the last flag written matches the last helper call.
			set {
				bool lockTaken = IntValues.Get(732) != 0;
				object obj = default(object);
				try {
					MonitorGate.Invoke(obj = syncRoot, ref lockTaken);
					signaled = value;
					if (signaled) {
						ReportMarker.Call(signalEvent);
					} else {
						ClipMarker.Call(signalEvent);
					}
				} finally {
					if (lockTaken) {
						ConfigToken.Invoke(obj);
					}
				}
			}
		}

		public void Wait() {
			StaticHolder62.Call(signalEvent);
		}

		public bool Wait(int timeoutMilliseconds)
		{
			return TangentMarker.Call(signalEvent, timeoutMilliseconds, IntValues.Get(736) != 0);
		}

		public bool Wait(TimeSpan timeout)
		{
			return StaticHolder101.Call(signalEvent, timeout, IntValues.Get(740) != 0);
		}

		public void WaitWhileSignaled()
		{
			if (IsSignaled) {
				Wait();
			}
		}

		/// <summary>
		/// The flag is read under the lock but released before waiting, so it can change in
		/// between; when it reads false, the result is a configured constant.
		/// </summary>
		public bool WaitWhileSignaled(int timeoutMilliseconds) {
			if (IsSignaled) {
				return Wait(timeoutMilliseconds);
			}
			return IntValues.Get(744) != 0;
		}

		public bool WaitWhileSignaled(TimeSpan timeout) {
			if (IsSignaled) {
				return Wait(timeout);
			}
			return IntValues.Get(748) != 0;
		}
	}
}
