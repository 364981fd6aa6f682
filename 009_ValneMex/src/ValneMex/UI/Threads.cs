/*
 * Marshals work onto a UI thread set up by either Init overload, WPF Dispatcher or WinForms
 * Control, and starts background threads whose exceptions are logged instead of escaping. Until an
 * Init call runs, every invoke and assertion logs a warning and does nothing, the generic invoke
 * returning default(T); when both are set, the Dispatcher is used.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Threading;

namespace ValneMex
{
	public class Threads
	{
		volatile Dispatcher mUIDispatcher = null;
		volatile Control mControl = null;
		
		
		public void Init(Dispatcher mainDispatcher)
		{
			mUIDispatcher = mainDispatcher;
		}
		
		public void Init(Control control)
		{
			mControl = control;
			// Reading Handle forces the window handle to be created, without which InvokeRequired
			// is false on every thread and Invoke cannot marshal.
			var h = mControl.Handle;
		}
		
		public bool Ready()
		{
			return (mUIDispatcher != null || mControl != null);
		}
		
		/// <summary>
		/// Runs the action inline when already on the UI thread, otherwise queues it without
		/// waiting, so the caller may return before it runs.
		/// </summary>
		public void InvokeOnUIThread(Action action)
		{
			if (!Ready())
			{
				Log.Warn("Invoke requested before ui thread initialized");
				return;
			}
			if (OnUIThread())
			{
				action();
			}
			else if (mUIDispatcher != null)
			{
				mUIDispatcher.BeginInvoke(action);
			}
			else
			{
				mControl.BeginInvoke(action);
			}
		}
		
		public void SyncInvokeOnUIThread(Action action)
		{
			if (!Ready())
			{
				Log.Warn("Synch invoke requested before ui thread initialized");
				return;
			}
			if (OnUIThread())
			{
				action();
			}
			else if (mUIDispatcher != null)
			{
				mUIDispatcher.Invoke(action);
			}
			else
			{
				mControl.Invoke(action);
			}
		}
		
		public T SyncInvokeOnUIThread<T>(Func<T> action)
		{
			if (!Ready())
			{
				Log.Warn("Invoke requested before ui thread initialized");
				return default(T);
			}
			if (OnUIThread())
			{
				return action();
			}
			else if (mUIDispatcher != null)
			{
				return mUIDispatcher.Invoke<T>(action);
			}
			else
			{
				return (T)mControl.Invoke(action);
			}
		}

		public void DebugAssert_UIThread()
		{
			if (!Ready())
			{
				Log.Warn("Called before threads initialized");
				return;
			}
			if (!OnUIThread())
				Log.Warn("Expected to be on UI thread but on managed thread: " + Thread.CurrentThread.ManagedThreadId);
		}
		
		public void DebugAssert_BackgroundThread()
		{
			if (!Ready())
			{
				Log.Warn("Called before threads initialized");
				return;
			}
			if (OnUIThread())
				Log.Warn("Expected to be on background thread but on managed thread: " + Thread.CurrentThread.ManagedThreadId);
		}
		
		/// <summary>
		/// Dispatcher.FromThread is null for a thread that has no dispatcher, which counts as off
		/// the UI thread.
		/// </summary>
		bool OnUIThread()
		{
			if (mUIDispatcher != null)
			{
				var cur = Dispatcher.FromThread(Thread.CurrentThread);
				return (cur != null && cur.Thread == mUIDispatcher.Thread);
			}
			else
			{
				return (mControl != null && !mControl.InvokeRequired);
			}
		}
		
		/// <summary>
		/// The thread is marked background so it does not keep the process alive; it is returned so
		/// callers can join it.
		/// </summary>
		public Thread SendToBackgroundThread(Action a)
		{
			var t = new Thread(GenericBackgroundThread);
			t.IsBackground = true;
			t.Start(a);
			return t;
		}
		
		public void GenericBackgroundThread(object o)
		{
			try
			{
				((Action)o)();
			}
			catch (Exception e)
			{
				Log.Error("Exception from background thread: " + e);
			}
		}
	}
}
