/*
 * Exposes one WMI object per active user session other than session 0, each wrapping a
 * SureClickUser built for that session's ID. Sessions are found through the Windows Terminal
 * Services API. GetSessionIDs lists them, Instances builds an object for each session that can be
 * constructed, and Instance binds a single object by its SessionID key. Each object reads its
 * values from the wrapped SureClickUser, either through WMI properties backed by TryGet or through
 * a Get handler. Its Put and Exec handlers answer every directive with Code 1.
 */
using System;
using System.Management.Instrumentation;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;

using com.hp.siam;
using com.hp.siam.attributes;
using com.hp.siam.models;

namespace com.hp.provider.sureclick
{
	/// <summary>
	/// Singleton = false lets WMI hold many objects of this class, told apart by the SessionID key
	/// property.
	/// </summary>
	[SiamProvider("siam-sureclick-1.0", "SW_ManagedSureClick", "ROOT\\hp\\instrumentedBIOS", "Bralara, Inc", "HP Sure Click SIAM User Instance Provider", false,
		CorrelationID = "8B374653-A9ED-45D8-AE1D-4470801EF021", Version = "1.0.0")]
	[ManagementQualifier("Description", Value = "HP Sure Click SIAM User Instance Provider")]
	[ManagementEntity(Name = "SW_ManagedSureClickUser", Singleton = false)]
	public sealed class SW_ManagedSureClickUser // Managed object format - one instance per logged in user
		: SiamInstanceService<SureClickUser>
    {
		/// <summary>
		/// State is read straight from native memory, so the member order must stay as it is:
		/// WTSActive is 0 and each later member counts up by one, matching the native enumeration.
		/// </summary>
		public enum WTS_CONNECTSTATE_CLASS
		{
			WTSActive,              // User logged on to WinStation
			WTSConnected,           // WinStation connected to client
			WTSConnectQuery,        // In the process of connecting to client
			WTSShadow,              // Shadowing another WinStation
			WTSDisconnected,        // WinStation logged on without client
			WTSIdle,                // Waiting for client to connect
			WTSListen,              // WinStation is listening for connection
			WTSReset,               // WinStation is being reset
			WTSDown,                // WinStation is down due to error
			WTSInit,                // WinStation in initialization
		}

		/// <summary>
		/// Sequential layout mirrors the native session record, so PtrToStructure and SizeOf read
		/// and step through the returned array correctly. The name is marshaled as an ANSI string,
		/// matching the ANSI entry point that the default import below resolves to.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct WTS_SESSION_INFO
		{
			public Int32 SessionID;
			[MarshalAs(UnmanagedType.LPStr)] public String WinStationName;
			public WTS_CONNECTSTATE_CLASS State;
		}

		/// <summary>
		/// Returns zero on failure. On success ppSessionInfo points to a native array of pCount
		/// records, which must be released with WTSFreeMemory.
		/// </summary>
		[DllImport("wtsapi32.dll", SetLastError = true)]
		private static extern Int32 WTSEnumerateSessions([In] IntPtr hServer, [In][MarshalAs(UnmanagedType.U4)] Int32 Reserved, [In][MarshalAs(UnmanagedType.U4)] Int32 Version, ref IntPtr ppSessionInfo, [In][Out][MarshalAs(UnmanagedType.U4)] ref Int32 pCount);

		[DllImport("wtsapi32.dll")]
		private static extern void WTSFreeMemory([In] IntPtr pMemory);

		/// <summary>
		/// Set once in the constructor and read by every property and by the Get handler, so each
		/// object reports on the one session it was built for.
		/// </summary>
		private SureClickUser mSureClickUser;

		/// <summary>
		/// Stores the value as text with Code 0, or an empty Value with Code 999 and the exception
		/// text, one item per directive.
		/// </summary>
		private void TrySecureGet<T>(Func<T> getter, SiamGet request, ref SiamGetResponse response)
		{
			try
			{
				logger.verbose("Secure getting " + request.Name);
				string value = getter().ToString();
				response.responses.Add(new SiamGetItemResponse
				{
					Name = request.Name,
					Value = value,
					Code = 0,
					Info = "Ok"
				});
			}
			catch (Exception e)
			{
				logger.error("Failed to secure get " + request.Name + ": " + e.ToString());
				response.responses.Add(new SiamGetItemResponse
				{
					Name = request.Name,
					Value = "",
					Info = e.ToString(),
					Code = 999
				});
			}
		}

		/// <summary>
		/// On an exception it returns default(T): false for the bool probes, 0 for SessionID and
		/// null for the string and array probes.
		/// </summary>
		private T TryGet<T>(Func<T> getter, string name)
		{
			try
			{
				logger.verbose("Getting " + name);
				return getter();
			}
			catch (Exception e)
			{
				logger.error("Failed to get " + name + ": " + e.ToString());
				return default(T);
			}
		}

		/// <summary>
		/// Returns the IDs of active sessions other than session 0. If enumeration fails it logs
		/// and returns an empty list, so no instances are listed. Example: sessions 0
		/// (Disconnected), 1 (Active) and 2 (Disconnected) give [1].
		/// </summary>
		private static List<int> GetSessionIDs()
		{
			List<int> sessionIDs = new List<int>();
			IntPtr pSessionInfo = IntPtr.Zero;
			int SessionCount = 0;

			// IntPtr.Zero selects the local server.
			if (WTSEnumerateSessions(IntPtr.Zero, 0, 1, ref pSessionInfo, ref SessionCount) == 0)
			{
				logger.error("WTSEnumerateSessions failed");
				return sessionIDs;
			}

			// A separate cursor walks the array, so pSessionInfo keeps the start address that
			// WTSFreeMemory needs.
			IntPtr current = pSessionInfo;
			for (int i = 0; i < SessionCount; i++)
			{
				WTS_SESSION_INFO si = (WTS_SESSION_INFO)Marshal.PtrToStructure(current, typeof(WTS_SESSION_INFO));
				logger.verbose("Found session " + si.SessionID.ToString() + " - state " + si.State.ToString());
				// Session 0 is skipped, along with every session not in WTSActive, such as
				// disconnected or listening ones.
				if (si.SessionID != 0 && si.State == WTS_CONNECTSTATE_CLASS.WTSActive)
				{
					sessionIDs.Add(si.SessionID);
				}
				// The cursor advances by the managed size of one record, which equals the native
				// stride because the layouts match.
				current += Marshal.SizeOf(typeof(WTS_SESSION_INFO));
			}
			// The buffer is freed only after the loop, once PtrToStructure has copied every
			// record, including its name string, into managed memory.
			WTSFreeMemory(pSessionInfo);

			return sessionIDs;
		}

		/// <summary>
		/// Built lazily with yield, so sessions are enumerated only when iteration starts. A
		/// session whose SureClickUser constructor throws is logged and skipped, so the listing can
		/// hold fewer objects than there are active sessions.
		/// </summary>
		[ManagementEnumerator]
		public static System.Collections.IEnumerable Instances()
		{
			foreach (var sessionId in GetSessionIDs())
			{
				SureClickUser sl = null;
				try
				{
					sl = new SureClickUser(sessionId);
				}
				catch (Exception e)
				{
					logger.error(e.Message);
					logger.verbose(e.StackTrace);
					continue;
				}
				yield return new SW_ManagedSureClickUser(sl);
			}
		}

		/// <summary>
		/// Binds one object from the SessionID key given by WMI. Unlike Instances, it logs a
		/// failure and rethrows it, so the caller sees the error instead of an empty result.
		/// </summary>
		[ManagementBind]
		public static SW_ManagedSureClickUser Instance([ManagementName("SessionID")] int sessionId)
		{
			try
			{
				return new SW_ManagedSureClickUser(new SureClickUser(sessionId));
			}
			catch (Exception e)
			{
				logger.error(e.Message);
				logger.verbose(e.StackTrace);
				throw;
			}
		}

		public SW_ManagedSureClickUser(SureClickUser sureClickUser) : base(sureClickUser)
        {
            mSureClickUser = sureClickUser;
            logger.verbose("Registering Exec handler");
			OnExecMethodCalled += (object sender, SiamExecMethodEventArgs args) =>
			{
				logger.tracein("Inside vendor EXEC method handler, received {0} directives", args.Request.Count);

				args.Response = new SiamExecResponse();
				args.Response.responses = new List<SiamExecResponseMethodItem>();

				foreach (var directive in args.Request)
				{
					var request = (SiamExec)directive;
					logger.verbose("REQUEST EXEC: {0}", request.Method);

					// Only the default case exists, so every exec directive, whatever its name, is
					// answered with Code 1. The put handler below does the same.
					switch (request.Method.ToLower())
                    {
                        default:
							args.Response.responses.Add(new SiamExecResponseMethodItem()
							{
								Method = request.Method,
								Info = "Method not found",
								Code = 1
							}
							);
							break;
					}
				}

				logger.traceout("Done with vendor EXEC method handler");
			};

			logger.verbose("Registering Put handler");
			OnPutMethodCalled += (object sender, SiamPutMethodEventArgs args) =>
			{
				logger.tracein("Inside vendor PUT method handler, received {0} directives", args.Request.Count);

				args.Response = new SiamPutResponse();
				args.Response.responses = new List<SiamPutItemResponse>();

				foreach (var directive in args.Request)
				{
					var request = (SiamPut)directive;
					logger.verbose("REQUEST PUT: {0}", request.Name);

					switch (request.Name.ToLower())
                    {
                        default:
							args.Response.responses.Add(new SiamPutItemResponse()
							{
								Name = request.Name,
								Code = 1,
								Info = "Property not found, or read-only"
							});
							break;
					}
				}

				logger.traceout("Done with vendor PUT method handler");
			};

			logger.verbose("Registering Get handler");
			OnGetMethodCalled += (object sender, SiamGetMethodEventArgs args) =>
			{
				logger.tracein("Inside vendor GET method handler, received {0} directives", args.Request.Count);

				args.Response = new SiamGetResponse();
				args.Response.responses = new List<SiamGetItemResponse>();

				foreach (var directive in args.Request)
				{
					var request = (SiamGet)directive;
					logger.verbose("REQUEST GET: {0}, of max {1}", request.Name, request.MaxValueLength);

					switch (request.Name.ToLower())
					{
						// Each case reads from the wrapped session object, and TrySecureGet turns
						// the value into text; counters come back as decimal text.
						case "isrunning":
							TrySecureGet(() => mSureClickUser.IsRunning, request, ref args.Response);
							break;
						case "isprotected":
							TrySecureGet(() => mSureClickUser.IsProtected, request, ref args.Response);
							break;
						case "activemicrovms":
							TrySecureGet(() => mSureClickUser.ActiveMicroVMs, request, ref args.Response);
							break;
						case "cumulativewebpages":
							TrySecureGet(() => mSureClickUser.CumulativeWebPages, request, ref args.Response);
							break;
						case "cumulativedocuments":
							TrySecureGet(() => mSureClickUser.CumulativeDocuments, request, ref args.Response);
							break;
						// The threats array is joined by SureClickHelpers.ListToCSV into one text
						// value, whereas the Threats property below returns the array itself.
						case "threats":
							TrySecureGet(() => SureClickHelpers.ListToCSV(mSureClickUser.Threats), request, ref args.Response);
							break;
						default:
							args.Response.responses.Add(new SiamGetItemResponse()
							{
								Name = request.Name,
								Value = "",
								Info = "Property not found",
								Code = 1
							}
							);
							break;
					}
				}

				logger.traceout("Done with vendor GET method handler");
			};
		}

		/// <summary>
		/// SessionID is the key that tells instances apart and is the value Instance receives when
		/// binding. A failed read reports 0.
		/// </summary>
		[ManagementKey]
		[ManagementQualifier("Description", Value = "Session ID")]
		public int SessionID
		{
			get { return TryGet(() => mSureClickUser.SessionID, "SessionID"); }
		}

		[ManagementProbe]
		[ManagementQualifier("Description", Value = "Is Sure Click running?")]
		public bool IsRunning
		{
			get { return TryGet(() => mSureClickUser.IsRunning, "IsRunning"); }
		}

		[ManagementProbe]
		[ManagementQualifier("Description", Value = "Is user protected?")]
		public bool IsProtected
		{
			get { return TryGet(() => mSureClickUser.IsProtected, "IsProtected"); }
		}

		/// <summary>
		/// The counters are exposed as strings converted inside the getter, so a failure returns
		/// null rather than a number.
		/// </summary>
		[ManagementProbe]
		[ManagementQualifier("Description", Value = "Number of active Micro-VMs")]
		public string ActiveMicroVMs
		{
			get { return TryGet(() => mSureClickUser.ActiveMicroVMs.ToString(), "ActiveMicroVMs"); }
		}

		[ManagementProbe]
		[ManagementQualifier("Description", Value = "Number of web pages opened in Micro-VMs since install")]
		public string CumulativeWebPages
		{
			get { return TryGet(() => mSureClickUser.CumulativeWebPages.ToString(), "CumulativeWebPages"); }
		}

		[ManagementProbe]
		[ManagementQualifier("Description", Value = "Number of documents opened in Micro-VMs since install")]
		public string CumulativeDocuments
		{
			get { return TryGet(() => mSureClickUser.CumulativeDocuments.ToString(), "CumulativeDocuments"); }
		}

		/// <summary>
		/// Returns the array as it is. A failed read returns null rather than an empty array.
		/// </summary>
		[ManagementProbe]
		[ManagementQualifier("Description", Value = "List of threats found")]
		public string[] Threats
		{
			get { return TryGet(() => mSureClickUser.Threats, "Threats"); }
		}
	}
}
