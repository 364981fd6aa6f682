/*
 * Lists the protocol version identifiers the program accepts and maps each one to the range of
 * message types allowed under it. IsMessageTypeSupported looks a version string up in that map and
 * tests the message type against the range it finds, so an unknown string gives false. All 33
 * versions appear both in SupportedVersions and in the map, and every range starts at HandshakeV1,
 * so versions differ only in how far their range reaches into Message.Types. A version present in
 * the list but absent from the map would have no supported message types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WeldeLio
{
    /// <summary>
    /// All members are static, so no instance is needed, and the nested Version class holds the
    /// identifiers.
    /// </summary>
    public class Protocol
    {
        /// <summary>
        /// Builds a fresh list on every call, so a caller can change its copy without affecting
        /// other callers. The list holds the same 33 constants that key the map, so every listed
        /// version passes the lookup in IsMessageTypeSupported.
        /// </summary>
        public static IList<string> SupportedVersions()
        {
            // The list runs from V33 down to V1, so the highest version comes first when the list
            // is walked in order.
            return new List<string>
            {
                Version.V33,
                Version.V32,
                Version.V31,
                Version.V30,
                Version.V29,
                Version.V28,
                Version.V27,
                Version.V26,
                Version.V25,
                Version.V24,
                Version.V23,
                Version.V22,
                Version.V21,
                Version.V20,
                Version.V19,
                Version.V18,
                Version.V17,
                Version.V16,
                Version.V15,
                Version.V14,
                Version.V13,
                Version.V12,
                Version.V11,
                Version.V10,
                Version.V9,
                Version.V8,
                Version.V7,
                Version.V6,
                Version.V5,
                Version.V4,
                Version.V3,
                Version.V2,
                Version.V1
            };
        }

        /// <summary>
        /// These constants are opaque identifiers. They are compared as whole strings and
        /// case-sensitively, because the map below uses the dictionary's default string comparer,
        /// so changing one character of a constant changes which key it matches.
        /// </summary>
        public class Version
        {
            /// <summary>
            /// Each constant serves both as a SupportedVersions entry and as a map key, which ties
            /// the two to the same text.
            /// </summary>
            public const string V1 = "tag:bralara.com,2018-02:protocols:google-chrome-extension:initial";
            public const string V2 = "tag:bralara.com,2018-06:protocols:google-chrome-extension:v2";
            public const string V3 = "tag:bralara.com,2018-07:protocols:google-chrome-extension:v3";
            public const string V4 = "tag:bralara.com,2018-08:protocols:google-chrome-extension:v4";
            public const string V5 = "tag:bralara.com,2018-11:protocols:google-chrome-extension:v5";
            public const string V6 = "tag:bralara.com,2018-12:protocols:google-chrome-extension:v6";
            public const string V7 = "tag:bralara.com,2019-01:protocols:google-chrome-extension:v7";
            public const string V8 = "tag:bralara.com,2019-06:protocols:google-chrome-extension:v8";
            public const string V9 = "tag:bralara.com,2019-07:protocols:google-chrome-extension:v9";
            public const string V10 = "tag:bralara.com,2019-09:protocols:google-chrome-extension:v10";
            public const string V11 = "tag:bralara.com,2019-10:protocols:google-chrome-extension:v11";
            public const string V12 = "tag:bralara.com,2019-11:protocols:google-chrome-extension:v12";
            public const string V13 = "tag:bralara.com,2019-12:protocols:google-chrome-extension:v13";
            public const string V14 = "tag:bralara.com,2020-01:protocols:google-chrome-extension:v14";
            public const string V15 = "tag:bralara.com,2020-02:protocols:google-chrome-extension:v15";
            public const string V16 = "tag:bralara.com,2020-02:protocols:google-chrome-extension:v16";
            public const string V17 = "tag:bralara.com,2020-04:protocols:google-chrome-extension:v17";
            public const string V18 = "tag:bralara.com,2020-05:protocols:google-chrome-extension:v18";
            public const string V19 = "tag:bralara.com,2020-05:protocols:google-chrome-extension:v19";
            /// <summary>
            /// Protocol only compares these tags as whole strings, so the shorter form used from
            /// V20 onward does not change how lookups work.
            /// </summary>
            public const string V20 = "tag:SBX,2020-10:v20";
            public const string V21 = "tag:SBX,2020-11:v21";
            public const string V22 = "tag:SBX+IP,2020-11:v22";
            public const string V23 = "tag:SBX+IP,2021-03:v23";
            public const string V24 = "tag:SBX+IP,2021-07:v24";
            public const string V25 = "tag:SBX+IP,2021-10:v25";
            public const string V26 = "tag:SBX+IP+UF,2023-01:v26";
            public const string V27 = "tag:SBX+IP+UF,2023-07:v27";
            public const string V28 = "tag:SBX+IP+UF,2023-10:v28";
            public const string V29 = "tag:SBX+IP+UF,2024-03:v29";
            public const string V30 = "tag:SBX+IP+UF,2024-05:v30";
            public const string V31 = "tag:SBX+IP+UF,2024-10:v31";
            public const string V32 = "tag:SBX+IP+UF+AI,2024-11:v32";
            /// <summary>
            /// V33 is the newest constant: it heads SupportedVersions, and its range in the map
            /// ends at ConfigChangedV33.
            /// </summary>
            public const string V33 = "tag:SBX+IP+UF+AI,2025-02:v33";
        }

        /// <summary>
        /// Answers whether a message type may be used under a given protocol version string. A null
        /// protocolVersion makes TryGetValue throw ArgumentNullException rather than return false.
        /// </summary>
        public static bool IsMessageTypeSupported(Message.Types messageType, string protocolVersion)
        {
            // TryGetValue fills this variable, and it is left at its default value when the
            // version is unknown.
            MessageTypeRange range;
            // The && short-circuits, so range is only used after a successful lookup. For example,
            // with Version.V1 the lookup yields Min HandshakeV1 and Max HeartbeatV1, and the
            // answer then depends on where messageType sits between them in Message.Types. With a
            // string that is not one of the constants, the result is false for every type.
            return supportedMessageTypes.TryGetValue(protocolVersion, out range) && range.Contains(messageType);
        }

        /// <summary>
        /// This is the single table behind IsMessageTypeSupported, built once by the static
        /// initializer. Its keys are the Version constants. Every Min is HandshakeV1, while each
        /// Max names the last type allowed for that version; for example, V27 ends at
        /// MakeUrlFilteringAlertV27 and V30 at DownloadCreatedV30.
        /// </summary>
        private static IDictionary<string, MessageTypeRange> supportedMessageTypes = new Dictionary<string, MessageTypeRange>()
        {
            {
                Version.V1, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.HeartbeatV1
                }
            },
            {
                Version.V2, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.EnabledFeaturesResponseV2
                }
            },
            {
                Version.V3, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ReputationChangedV3
                }
            },
            {
                Version.V4, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.BlockedPageDataResponseV4
                }
            },
            {
                Version.V5, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.PopupDataResponseV5
                }
            },
            {
                Version.V6, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.TrustUrlV6
                }
            },
            {
                Version.V7, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV7
                }
            },
            {
                Version.V8, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV8
                }
            },
            {
                Version.V9, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV9
                }
            },
            {
                Version.V10, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.HeartbeatV10
                }
            },
            {
                Version.V11, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV11
                }
            },
            {
                Version.V12, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV12
                }
            },
            {
                Version.V13, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV13
                }
            },
            {
                Version.V14, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV14
                }
            },
            {
                Version.V15, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV15
                }
            },
            {
                Version.V16, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ExternalAppLinkRequestV16
                }
            },
            {
                Version.V17, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV17
                }
            },
            {
                Version.V18, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.PopupDataResponseV18
                }
            },
            {
                Version.V19, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV19
                }
            },
            {
                Version.V20, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV20
                }
            },
            {
                Version.V21, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV21
                }
            },
            {
                Version.V22, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV22
                }
            },
            {
                Version.V23, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV23
                }
            },
            {
                Version.V24, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV24
                }
            },
            {
                Version.V25, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.PopupDataResponseV25
                }
            },
            {
                Version.V26, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV26
                }
            },
            {
                Version.V27, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.MakeUrlFilteringAlertV27
                }
            },
            {
                Version.V28, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.MakeUrlFilteringAlertV28
                }
            },
            {
                Version.V29, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ShowUrlFilteringStatusMsgOverlayV29
                }
            },
            {
                Version.V30, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.DownloadCreatedV30
                }
            },
            {
                Version.V31, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.OnLogoAnalysisCompleteV31
                }
            },
            {
                Version.V32, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.PreparePhishingReportV32
                }
            },
            {
                Version.V33, new MessageTypeRange
                {
                    Min = Message.Types.HandshakeV1,
                    Max = Message.Types.ConfigChangedV33
                }
            },
        };
    }
}
