using System;
using System.Threading;
using System.Runtime.InteropServices;

using SureSenseLib;

namespace ValneMex
{
	class SureSenseInterfaceServiceFetcher
	{
		private OnServiceFetched mCallback = null;
		static bool mSuppressErrorLogging = false;
		public delegate void OnServiceFetched (ISureSenseInterface service);
		
		[DllImport("SoldaTo.dll", CallingConvention = CallingConvention.StdCall)]
		static extern int GetSureSenseInterface(bool suppressLogging, out ISureSenseInterface s);
		
		public SureSenseInterfaceServiceFetcher(OnServiceFetched callback)
		{
			mCallback = callback;
		}
		
		public static ISureSenseInterface QuerySureSenseInterfaceCOM()
		{
			// If this fails too many times, it could be bad: it indicates something not working on the system, and we don't want to flood the logs
			int hr = GetSureSenseInterface(mSuppressErrorLogging, out var unk);
			if (hr != 0)
			{
				if (mSuppressErrorLogging)
					Log.Verbose("GetSureSenseInterface returned error result: " + hr.ToString());
				else
					Log.Debug("GetSureSenseInterface returned error result: " + hr.ToString());
				// After a failure, later failures log at Verbose and the flag is also passed to
				// the native call. The next success resets it, so only the first failure in a run
				// logs at Debug.
				mSuppressErrorLogging = true;
				return null;
			}

			mSuppressErrorLogging = false;
			return unk;
		}
		
		public bool FetchSureSenseService()
		{
			try
			{
				ISureSenseInterface c = QuerySureSenseInterfaceCOM();
				if (c != null)
				{
					Log.Verbose("Service fetched successfully");
					// The callback runs on the calling thread, which is the background thread when
					// started through BeginFetchSureSenseService. If the callback throws, the
					// catch below reports it as a failed fetch.
					mCallback(c);
					return true;
				}
			}
			catch (Exception e)
			{
					Log.Debug("Could not fetch Sure Sense service: " + e.Message);
				// something failed - it didn't initialize, or it didn't give us a valid service
				// most likely Sure Sense is not installed yet
				// ignore exception and fail
			}
			return false;
		}
		
		public void BeginFetchSureSenseService()
		{
			Thread thread = new Thread(FetchSureSenseServiceThread);
			// A background thread, so a pending fetch does not keep the process alive at exit.
			thread.IsBackground = true;
			thread.Start();
		}
		
		
		private void FetchSureSenseServiceThread()
		{
			try
			{
				FetchSureSenseService();
				Log.Verbose("Finished");
			}
			catch (Exception e)
			{
				Log.Error("Unexpected error:" + e.Message);
			}
		}

	}
}
