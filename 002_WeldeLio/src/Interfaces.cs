/*
 * Declares the contracts of a browser-extension messaging layer. A pipe moves raw bytes and raises
 * events for reads, writes, errors and closed input, and further callbacks report message lengths,
 * contents, decoding outcomes and unhandled messages. Decoders turn a JSON token into a Message,
 * and handlers receive typed messages and return whether they used them. Configuration arrives as
 * IConfig and IReputation snapshots: IConfigReader raises events when either changes, and
 * IConfigObserverLib reads and writes named properties. The handshake interfaces report the
 * version strings received and the one negotiated.
 */
using ManageabilityLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Utils;

namespace WeldeLio
{
    #region Interfaces

    /// <summary>
    /// These delegates are the event vocabulary of the pipe and decoding stages, and each one
    /// carries only what its stage produces, such as raw bytes, a read length or a decoded Message.
    /// </summary>
    public delegate void OnBytesRead(byte[] buffer);
    public delegate void OnBytesWritten();
    public delegate void OnMessageSent(Message message);
    public delegate void OnMessageRead(string content);
    public delegate void OnMessageLengthRead(int length);

    /// <summary>
    /// Decoding reports success with the Message, and reports failure with both the encoded text
    /// and the exception that decoding raised.
    /// </summary>
    public delegate void OnMessageDecoded(Message message);
    public delegate void OnMessageDecodeFailed(string encodedMessage, Exception e);
    public delegate void OnUnhandledMessage(Message message);

    public delegate void OnMessagePipeError(Exception error);
    public delegate void OnInputClosed();

    public delegate void OnDispatcherError(Exception e);

    /// <summary>
    /// Receives the full set of ids as one sequence, and IConfigObserverLib raises it through
    /// OnUpdatedId.
    /// </summary>
    public delegate void UpdatedId(IEnumerable<string> ids);


	/// <summary>
	/// Possible messages to handle
	/// </summary>
	public interface IMessageHandler
	{
		/// <summary>
		/// There is one overload per message class. Each returns true when the message was used and
		/// false otherwise; UrlFilteringMessageHandler, for example, returns false when sending
		/// over the channel throws a COMException.
		/// </summary>
		bool HandleMessage(HandshakeV1Message message);

		bool HandleMessage(DownloadCompleteV1Message message);

		bool HandleMessage(LaunchBrowserRequestV1Message message);

		bool HandleMessage(LaunchBrowserResponseV1Message message);

		bool HandleMessage(ConfigRequestV1Message message);

		bool HandleMessage(ConfigChangedV1Message message);

		bool HandleMessage(ReputationChangedV3Message message);

		bool HandleMessage(LogMessageV1Message message);

		bool HandleMessage(AddUserTrustedOriginV1Message message);

		bool HandleMessage(AddUserUntrustedOriginV1Message message);

		bool HandleMessage(HelperErrorV1Message message);

		bool HandleMessage(DormantStateChangedV1Message message);

		bool HandleMessage(IsFileUrlTrustedRequestV1Message message);

		bool HandleMessage(IsFileUrlTrustedResponseV1Message message);

		bool HandleMessage(ClearRememberedDecisionsV1Message message);

		bool HandleMessage(EnabledFeaturesRequestV2 message);

		bool HandleMessage(EnabledFeaturesResponseV2 message);

		bool HandleMessage(ClearRememberedOriginV3Message message);

		bool HandleMessage(ConfigChangedV3Message message);

		bool HandleMessage(ConfigChangedV4Message message);

		bool HandleMessage(ConfigChangedV5Message message);

		bool HandleMessage(ConfigChangedV7Message message);

		bool HandleMessage(ConfigChangedV8Message message);

		bool HandleMessage(ConfigChangedV9Message message);

		bool HandleMessage(HeartbeatV10Message message);
		bool HandleMessage(ConfigChangedV11Message message);
		bool HandleMessage(ConfigChangedV12Message message);
		bool HandleMessage(ConfigChangedV13Message message);
		bool HandleMessage(ConfigChangedV14Message message);
		bool HandleMessage(ConfigChangedV15Message message);
		bool HandleMessage(ConfigChangedV17Message message);
		bool HandleMessage(ConfigChangedV19Message message);
		bool HandleMessage(ConfigChangedV20Message message);
		bool HandleMessage(ConfigChangedV21Message message);
		bool HandleMessage(PhishingCategoryRequestV22Message message);
		bool HandleMessage(PhishingCategoryResponseV22Message message);
		bool HandleMessage(PhishingHostStatusChangeV22Message message);
		bool HandleMessage(PreparePhishingReportV22Message message);
		bool HandleMessage(AddPhishingReportActionV22Message message);
		bool HandleMessage(HelperRunningV22Message message);
		bool HandleMessage(HelperExitedV22Message message);
		bool HandleMessage(SendPhishingReportV22Message message);

		bool HandleMessage(ConfigChangedV22Message message);

		bool HandleMessage(ConfigChangedV23Message message);

		bool HandleMessage(IdentityProtectionRunningV24Message message);
		bool HandleMessage(ConfigChangedV24Message message);

		bool HandleMessage(MakeUrlFilteringAlertV26Message message);
		bool HandleMessage(ConfigChangedV26Message message);

		bool HandleMessage(MakeUrlFilteringAlertV27Message message);

		bool HandleMessage(PreparePhishingReportV28Message message);
		bool HandleMessage(ConfigChangedV28Message message);

		bool HandleMessage(MakeUrlFilteringAlertV28Message message);

		bool HandleMessage(ConfigChangedV29Message message);

		bool HandleMessage(DownloadCreatedV30Message message);

		bool HandleMessage(AnalyseWebsiteScreenshotRequestV31Message message);

		bool HandleMessage(AnalyseWebsiteScreenshotResponseV31Message message);

        bool HandleMessage(PreparePhishingReportV32Message message);

        

    }
	/// <summary>
	/// Message Pipe to handle reading and writing of messages.
	/// </summary>
	public interface IMessagePipe : IDisposable
	{
		/// <summary>
		/// The events cover completed reads and writes, pipe errors and the input side closing;
		/// OnInputClosed carries no arguments.
		/// </summary>
		event OnBytesRead OnBytesRead;
		event OnBytesWritten OnBytesWritten;
		event OnMessagePipeError OnMessagePipeError;
		event OnInputClosed OnInputClosed;

		/// <summary>
		/// Read is given the number of bytes wanted and hands the result to the supplied callback
		/// instead of returning it.
		/// </summary>
		void Read(int nBytesToRead, System.Action<Byte[]> onBytesRead);

		void Write(Byte[] buffer, int count);
	}

	/// <summary>
	/// This is the channel to the browser side. UrlFilteringMessageHandler sends its alerts through
	/// HandleBrowserExtensionNotification as a JSON string and treats a COMException from it as a
	/// failed send.
	/// </summary>
	public interface IBrChannel
	{
		void LaunchSecureBrowserFromHostSvr(string url);

		/// <summary>
		/// Requests return their JSON reply through an out parameter, while notifications get no
		/// reply.
		/// </summary>
		void HandleBrowserExtensionRequest(string jsonRequest, out string jsonResponse);

		void HandleBrowserExtensionNotification(string jsonEvent);
	}

	public interface IBrowserInfo
	{
		/// <summary>
		/// The Browser value is nullable, so it may be unknown; UrlFilteringMessageHandler passes
		/// it to EncodeBEAMessage whether or not it is null.
		/// </summary>
		ExtensionUtils.Browser? Browser { get; }
	}

	public interface IReputation
	{
		/// <summary>
		/// Each pair holds a site string and an unsigned 64-bit value, and ReputationChunker splits
		/// this array into messages of at most 2000 entries.
		/// </summary>
		Optional<Pair<String, UInt64>[]> ReputableSites { get; }
	}
	/// <summary>
	/// Every member is wrapped in Optional, so a reader has to handle an absent setting separately
	/// from one set to false, zero or empty.
	/// </summary>
	public interface IConfig
	{
		/// <summary>
		/// IsEnabledV1 and IsEnabledV11 share the IsEnabledDataV1 type, while the later versions
		/// each have their own data type.
		/// </summary>
		Optional<IsEnabledDataV1> IsEnabledV1 { get; }
		Optional<IsEnabledDataV1> IsEnabledV11 { get; }
		Optional<IsEnabledDataV12> IsEnabledV12 { get; }
		Optional<IsEnabledDataV14> IsEnabledV14 { get; }
		Optional<IsEnabledDataV21> IsEnabledV21 { get; }
		Optional<IsEnabledDataV22> IsEnabledV22 { get; }
		Optional<PhishingSourceSitesData> PhishingSourceSites { get; }
		Optional<SerializedPhishingNavSeqData> PhishingNavigationSequences { get; }

		Optional<String[]> TrustedSites { get; }

		Optional<String[]> UntrustedSites { get; }

		Optional<String[]> UserTrustedOrigins { get; }

		Optional<String[]> UserUntrustedOrigins { get; }

		Optional<Boolean> OpenPhishingLinksInSecureBrowser { get; }

		Optional<Boolean> PrioritiseTrustedSites { get; }
		Optional<Boolean> PromptForUncategorized { get; }

		Optional<SerializedIntranetSitesV20> IntranetSitesV20 { get; }

		Optional<bool> ProtectLinks { get; }
		Optional<bool> ProtectFileURLs { get; }
		Optional<bool> ProtectPDFs { get; }

		Optional<bool> WaitForDebugger { get; }

		Optional<SerializedNewTabPageUrlsV7> NewTabPageUrlsV7 { get; }
		Optional<SerializedNewTabPageUrlsV12> NewTabPageUrlsV12 { get; }

		Optional<String> BlockedPageLearnMoreURL { get; }

		Optional<bool> BecomeUnresponsive { get; }

		Optional<bool> SecureBrowserRedirectTrustedSites { get; }

		/// <summary>
		/// This member uses the enum nested in ConfigChangedV11Message, so this interface depends
		/// on that message class.
		/// </summary>
		Optional<ConfigChangedV11Message.SureClickStatuses> SureClickStatus { get; }

		Optional<bool> CloseLaunchedPageTabs { get; }

		Optional<SerializedIPConfigV22> IdentityProtectionConfigV22 { get; }
		Optional<SerializedIPConfigV28> IdentityProtectionConfigV28 { get; }
		Optional<SerializedIPConfigV33> IdentityProtectionConfigV33 { get; }

		Optional<string[]> UFBlockedCategories { get; }

		Optional<bool> UFDomainAgeCheckEnabled { get; }

		Optional<int> UFDomainAgeCheckMinDays { get; }

		Optional<bool> UFStatusCodeCheckEnabled { get; }

	}


    /// <summary>
    /// Carries the negotiated version string. Protocol.IsMessageTypeSupported looks such strings up
    /// among the Protocol.Version constants and returns false for any other string.
    /// </summary>
    public delegate void OnHandshakeSent(string negotiatedVersion);
	/// <summary>
	/// Handshake sender, handles sending the handshake message.
	/// </summary>
	public interface IHandshakeSender
	{
		event OnHandshakeSent OnHandshakeSent;
		/// <summary>
		/// Handshaken and NegotiatedVersion let callers check the handshake state without having
		/// subscribed to OnHandshakeSent.
		/// </summary>
		Boolean Handshaken { get; }
		string NegotiatedVersion { get; }
	}

    /// <summary>
    /// Carries the array of version strings found in a received handshake.
    /// </summary>
    public delegate void OnHandshakeReceived(string[] versions);
    /// <summary>
    /// Handshake receiver, handles dealing with a receipt of a handshake message.
    /// </summary>
    public interface IHandshakeReceiver
	{
		event OnHandshakeReceived OnHandshakeReceived;
	}



    /// <summary>
    /// Events that are broadcasted by bro to notify of changes in config file state
    /// </summary>
    public delegate void ConfigUpdated(IConfig config);

    /// <summary>
    /// Events that are broadcasted by bro to notify of changes in reputation file state
    /// </summary>
    public delegate void ReputationUpdated(IReputation config);

    /// <summary>
    /// Events that are broadcasted by bro to notify of changes in config file state
    /// </summary>
    public interface IConfigReader
	{
		/// <summary>
		/// Broadcasts when the config file updates
		/// </summary>
		event ConfigUpdated OnConfigUpdated;

		/// <summary>
		/// Broadcasts when the reputation file updates
		/// </summary>
		event ReputationUpdated OnReputationUpdated;

		/// <summary>
		/// Broadcasts when the config file is updated with new Enabled Features data.
		/// Relates to abstracted config items
		/// </summary>
		event ConfigUpdated OnEnabledFeaturesUpdated;


		/// <summary>
		/// Returns first successfully parsed config file contents
		/// </summary>
		IConfig Config { get; }

		/// <summary>
		/// Returns first successfully parsed reputation file contents
		/// </summary>
		IReputation Reputation { get; }
	}

    /// <summary>
    /// Reads and writes configuration properties by name and returns Optional values;
    /// UserOriginHandler uses it with dotted names such as Browser.SBX.State.UserTrustedOrigins.
    /// </summary>
    public interface IConfigObserverLib : IDisposable
    {
        Optional<Int32> GetIntProperty(String name);
        Optional<Boolean> GetBoolProperty(String name);
        Optional<String> GetStringProperty(String name);

        Optional<String[]> GetStringListProperty(String name);
        /// <summary>
        /// SetStringListProperty replaces a whole list, so passing an empty array clears it, as
        /// UserOriginHandler does. AddToStringListProperty and RemoveFromStringListProperty each
        /// change a single entry.
        /// </summary>
        void SetStringListProperty(String name, String[] value);
        void AddToStringListProperty(string name, string value);
        void RemoveFromStringListProperty(string name, string strToRemove);

        void SetStringProperty(String name, String value);
        void SetBoolProperty(String name, Boolean value);
        Optional<bool> IsBralaraEnabled(bool ignoreTemplate = false);


        Optional<Boolean> StartedBySecureBrowser();

        event UpdatedId OnUpdatedId;

        Optional<String> GenerateThreatCloudAuthQueryParams();
    }

    // The function type for the various Json message decoders
    internal delegate Message DecodeMessage(JToken payload);

    /// <summary>
    /// Handles a decoded message, need to provide an implemenation to process received messages.
    /// </summary>
    /// <returns>Responds with whether it used the message or not</returns>
    public delegate Boolean HandleMessage(Message message);

	/// <summary>
	/// Groups per-user device queries and actions. Every Get method, and IsFileURLTrusted, reports
	/// its result through an out int parameter rather than a return value.
	/// </summary>
	public interface IDeviceServicePerUser
	{
		void BrowserDownloadCreated(string url, string file);

		void BrowserDownloadComplete(string url, string file);

		void IsFileURLTrusted(string file_url_spec, out int is_trusted);

		void LaunchSecureBrowser(string url);

		void GetIsEnterpriseProduct(out int value);

		void GetIsProTrialProduct(out int value);

		void GetIsProKodiakProduct(out int value);

		void GetIsProDaasProduct(out int value);

		void GetIsHPConsumerMachine(out int value);
	}

	#endregion
}
