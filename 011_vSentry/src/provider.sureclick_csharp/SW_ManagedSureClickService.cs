/*
 * Exposes one machine-wide WMI object whose operations are carried out by the static
 * SureClickMachine class, reached by two routes. Plain WMI methods and properties call
 * SureClickMachine through TryMethod, TryGet and TrySet, which log and turn any exception into a
 * return code, a default value or a silent no-op. The constructor also registers Get, Put and Exec
 * event handlers that receive lists of directives. Each handler appends one response item per
 * directive: Code 0 on success, 1 for an unknown name and 999 when the call threw. Every handler
 * lowercases the name before its switch, so name matching is case-insensitive.
 */
using System;
using System.Collections.Generic;
using System.Management.Instrumentation;


using com.hp.siam;
using com.hp.siam.attributes;
using com.hp.siam.models;

namespace com.hp.provider.sureclick
{

    /// <summary>
    /// Singleton = true in ManagementEntity makes WMI see exactly one object of this class, so
    /// every property read and write goes to the same machine-wide state.
    /// </summary>
    [SiamProvider("siam-sureclick-1.0", "SW_ManagedSureClick", "ROOT\\hp\\instrumentedBIOS", "Bralara, Inc", "HP Sure Click SIAM Provider", false,
        CorrelationID = "8B374653-A9ED-45D8-AE1D-4470801EF021", Version = "1.0.0")]
    [ManagementQualifier("Description", Value = "HP Sure Click SIAM Provider")]
    [ManagementEntity(Name = "SW_ManagedSureClickService", Singleton = true)]
    public sealed class SW_ManagedSureClickService // WMI class instance - only one!
        : SiamSingletonService
    {
        /// <summary>
        /// Runs one exec directive and records its outcome in response instead of throwing, so one
        /// failing directive does not stop the rest of the batch from being answered. An exception
        /// is stored as its full text in Info with Code 999.
        /// </summary>
        private void TrySecureMethod(Action action, SiamExec request, ref SiamExecResponse response)
        {
            try
            {
                logger.verbose("Calling secure method " + request.Method);
                action();
                response.responses.Add(new SiamExecResponseMethodItem
                {
                    Method = request.Method,
                    Info = "Ok",
                    Code = 0
                });
            }
            catch (Exception e)
            {
                logger.error("Calling secure method " + request.Method + " failed: " + e.ToString());
                response.responses.Add(new SiamExecResponseMethodItem
                {
                    Method = request.Method,
                    Info = e.ToString(),
                    Code = 999
                });
            }
        }

        /// <summary>
        /// Reads the value for one get directive and stores it as text, so a bool comes back as
        /// "True" or "False". On failure Value is the empty string with Code 999, so callers must
        /// check Code, not Value, to tell an error from an empty result.
        /// </summary>
        private void TrySecureGet<T>(Func<T> getter, SiamGet request, ref SiamGetResponse response)
        {
            try
            {
                logger.verbose("Secure getting " + request.Name);
                // A null result throws on ToString here and is reported through the catch as Code
                // 999.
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
        /// Applies a value the caller has already parsed and records the outcome per directive. The
        /// response item carries no Value, only Code 0 or 999 and Info.
        /// </summary>
        private void TrySecureSet<T>(Action<T> setter, T value, SiamPut request, ref SiamPutResponse response)
        {
            try
            {
                logger.verbose("Setting " + request.Name + " to " + value.ToString());
                setter(value);
                response.responses.Add(new SiamPutItemResponse
                {
                    Name = request.Name,
                    Code = 0,
                    Info = "Ok"
                });
            }
            catch (Exception e)
            {
                logger.error("Failed to secure set " + request.Name + " to " + value.ToString() + ": " + e.ToString());
                response.responses.Add(new SiamPutItemResponse
                {
                    Name = request.Name,
                    Info = e.ToString(),
                    Code = 999
                });
            }
        }

        /// <summary>
        /// Backs the plain WMI methods and reports only 0 for success or 1 for failure; the
        /// exception detail goes to the log, not to the WMI caller. It is static because the
        /// methods it serves are static tasks with no instance.
        /// </summary>
        private static int TryMethod(Action action, string name)
        {
            try
            {
                logger.verbose("Calling method " + name);
                action();
                return 0;
            }
            catch (Exception e)
            {
                logger.error("Calling method " + name + " failed: " + e.ToString());
                return 1;
            }
        }

        /// <summary>
        /// Backs the WMI property getters. On an exception it returns default(T), so a failed read
        /// of a bool property looks the same to the caller as a genuine false.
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
        /// Backs the WMI property setters. When IsI1Allowed is false the write is dropped and only
        /// logged, so a direct property set succeeds silently with no effect and changes must go
        /// through the put task. Exceptions from the setter are likewise logged and swallowed.
        /// </summary>
        private void TrySet<T>(Action<T> setter, T value, string name)
        {
            try
            {
                if (!IsI1Allowed)
                {
                    logger.verbose("Setting " + name + " directly not permitted - use put method");
                    return;
                }
                
                logger.verbose("Setting " + name + " to " + value.ToString());
                setter(value);
            }
            catch (Exception e)
            {
                logger.error("Failed to set " + name + " to " + value.ToString() + ": " + e.ToString());
            }
        }

        /// <summary>
        /// The three XML tasks pass the caller's document unchanged to getImpl, putImpl and
        /// execImpl and return their code and response text as they are.
        /// </summary>
        [ManagementTask]
        public static int get(string xmlDocument, out string xmlResponse)
        {
            return getImpl(xmlDocument, out xmlResponse);
        }

        [ManagementTask]
        public static int put(string xmlDocument, out string xmlResponse)
        {
            return putImpl(xmlDocument, out xmlResponse);
        }

        [ManagementTask]
        public static int exec(string xmlDocument, out string xmlResponse)
        {
            return execImpl(xmlDocument, out xmlResponse);
        }

        /// <summary>
        /// ManagementBind marks this as the constructor WMI uses to bind the singleton. Each
        /// handler registered here replaces args.Response with a fresh object on every call, so a
        /// result reflects only the directives of the current call.
        /// </summary>
        [ManagementBind]
        public SW_ManagedSureClickService()
        {
            // Preload service in case we're never retained
            SureClickMachine.GetDeviceService();
            RemoveAllRegistrations();                        //signaling to service that there is no previously registered provider
            logger.verbose("Registering Exec handler");
            OnExecMethodCalled += (object sender, SiamExecMethodEventArgs args) =>
            {
                logger.tracein("Inside vendor EXEC method handler, received {0} directives", args.Request.Count);
                
                // The list is filled in directive order, one item per directive, so callers can
                // match results to requests by position as well as by Method.
                args.Response = new SiamExecResponse();
                args.Response.responses = new List<SiamExecResponseMethodItem>();
                
                foreach (var directive in args.Request)
                { 
                    var request = (SiamExec) directive;
                    logger.verbose("REQUEST EXEC: {0}", request.Method);

                    // Lowering the name makes "Activate", "ACTIVATE" and "activate" reach the same
                    // case. Every known method goes through TrySecureMethod so its outcome is
                    // recorded per directive.
                    switch(request.Method.ToLower())
                    {
                        case "activate":
                            TrySecureMethod(() => SureClickMachine.Activate(), request, ref args.Response);
                            break;
                        case "wakefrompassive":
                            TrySecureMethod(() => SureClickMachine.WakeFromPassive(), request, ref args.Response);
                            break;
                        case "enable":
                            TrySecureMethod(() => SureClickMachine.Enable(), request, ref args.Response);
                            break;
                        case "disable":
                            TrySecureMethod(() => SureClickMachine.Disable(), request, ref args.Response);
                            break;
                        // A name outside the four known ones gets Code 1 rather than an exception,
                        // so a batch containing one unknown method still gets a result for each
                        // directive.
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
            // Only the put handler changes settings from a directive. Unlike the property setters,
            // it does not check IsI1Allowed.
            OnPutMethodCalled += (object sender, SiamPutMethodEventArgs args) =>
            {
                logger.tracein("Inside vendor PUT method handler, received {0} directives", args.Request.Count);
                
                args.Response = new SiamPutResponse();
                args.Response.responses = new List<SiamPutItemResponse>();
                
                foreach (var directive in args.Request)
                { 
                    var request = (SiamPut) directive;
                    logger.verbose("REQUEST PUT: {0}", request.Name);

                    switch(request.Name.ToLower())
                    {
                        case "cloudupload":
                            // The text is turned into a bool by comparing its lowercased form with
                            // "true". "True" and "TRUE" give true, while any other text, such as
                            // "1", "yes" or "", gives false.
                            TrySecureSet((v) => SureClickMachine.CloudUpload = v, request.Value.ToLower() == "true", request, ref args.Response);
                            break;
                        case "showdisablebutton":
                            TrySecureSet((v) => SureClickMachine.ShowDisableButton = v, request.Value.ToLower() == "true", request, ref args.Response);
                            break;
                        case "logging":
                            TrySecureSet((v) => SureClickMachine.Logging = v, request.Value.ToLower() == "true", request, ref args.Response);
                            break;
                        // Only the three writable settings are matched. Status names such as
                        // isactivated fall through to Code 1, which is why the message also covers
                        // read-only names.
                        default:
                            args.Response.responses.Add(new SiamPutItemResponse()
                                {
                                    Name = request.Name,
                                    Code = 1,
                                    Info = "Property not found, or read-only"
                                }
                            );
                            break;
                    }
                }

                logger.traceout("Done with vendor PUT method handler");
            };

            logger.verbose("Registering Get handler");
            // MaxValueLength is only logged; values are returned at full length.
            OnGetMethodCalled += (object sender, SiamGetMethodEventArgs args) =>
            {
                logger.tracein("Inside vendor GET method handler, received {0} directives", args.Request.Count);
                
                args.Response = new SiamGetResponse();
                args.Response.responses = new List<SiamGetItemResponse>();

                foreach (var directive in args.Request)
                { 
                    var request = (SiamGet) directive;
                    logger.verbose("REQUEST GET: {0}, of max {1}", request.Name, request.MaxValueLength);

                    switch(request.Name.ToLower())
                    {
                        // Every case hands a property getter to TrySecureGet, which turns the
                        // value into text. For example, isactivated yields "True" or "False".
                        case "isactivated":
                            TrySecureGet(() => SureClickMachine.IsActivated, request, ref args.Response);
                            break;
                        case "ispassive":
                            TrySecureGet(() => SureClickMachine.IsPassive, request, ref args.Response);
                            break;
                        case "isenabled":
                            TrySecureGet(() => SureClickMachine.IsEnabled, request, ref args.Response);
                            break;
                        case "cloudupload":
                            TrySecureGet(() => SureClickMachine.CloudUpload, request, ref args.Response);
                            break;
                        case "showdisablebutton":
                            TrySecureGet(() => SureClickMachine.ShowDisableButton, request, ref args.Response);
                            break;
                        case "logging":
                            TrySecureGet(() => SureClickMachine.Logging, request, ref args.Response);
                            break;
                        case "fingerprint":
                            TrySecureGet(() => SureClickMachine.Fingerprint, request, ref args.Response);
                            break;
                        // An unknown name gets Code 1 with an empty Value, the same empty Value a
                        // failed read gets, so only Code tells them apart.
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

        #region methods

        /// <summary>
        /// Each WMI method makes the same SureClickMachine call as the matching exec case, but
        /// through TryMethod: it returns 0 on success, 1 on any exception, and no exception text.
        /// </summary>
        [ManagementTask]
        [ManagementQualifier("Description", Value = "Activate Sure Click")]
        public static int Activate()
        {
            return TryMethod(() => SureClickMachine.Activate(), "Activate");
        }

        [ManagementTask]
        [ManagementQualifier("Description", Value = "Wake Sure Click from passive state")]
        public static int WakeFromPassive()
        {
            return TryMethod(() => SureClickMachine.WakeFromPassive(), "WakeFromPassive");
        }

        [ManagementTask]
        [ManagementQualifier("Description", Value = "Enable Sure Click")]
        public static int Enable()
        {
            return TryMethod(() => SureClickMachine.Enable(), "Enable");
        }

        [ManagementTask]
        [ManagementQualifier("Description", Value = "Disable Sure Click")]
        public static int Disable()
        {
            return TryMethod(() => SureClickMachine.Disable(), "Disable");
        }

        [ManagementTask]
        [ManagementQualifier("Description", Value = "no longer used")]
        public static int AddTrustedSite(string site)
        {
            return 0;
        }

        [ManagementTask]
        [ManagementQualifier("Description", Value = "no longer used")]
        public static int RemoveTrustedSite(string site)
        {
            return 0;
        }

        #endregion

        #region properties


        // Probes (ReadOnly)
        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Is Sure Click activated?")]
        public bool IsActivated
        {
            // Read-only status probes; a failed read reports false rather than raising a WMI
            // error.
            get { return TryGet(() => SureClickMachine.IsActivated, "IsActivated"); }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Is Sure Click passive?")]
        public bool IsPassive
        {
            get { return TryGet(() => SureClickMachine.IsPassive, "IsPassive"); }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Is Sure Click enabled?")]
        public bool IsEnabled
        {
            get { return TryGet(() => SureClickMachine.IsEnabled, "IsEnabled"); }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "No longer used")]
        public string[] TrustedSites
        {
            get { return new string[] { }; }
        }

        // Configurations (ReadWrite)

        [ManagementConfiguration]
        [ManagementQualifier("Description", Value = "No longer used")]
        public bool TrustIESites
        {
            get { return false; }
            set { }
        }

        [ManagementConfiguration]
        [ManagementQualifier("Description", Value = "No longer used")]
        public bool AdvancedProtection
        {
            get { return false; }
            set { }
        }

        [ManagementConfiguration]
        [ManagementQualifier("Description", Value = "Is Cloud Upload enabled?")]
        public bool CloudUpload
        {
            // These settings pair a TryGet reader with a TrySet writer. Reads always reach
            // SureClickMachine, while writes take effect only when IsI1Allowed is true.
            get { return TryGet(() => SureClickMachine.CloudUpload, "CloudUpload"); }
            set { TrySet((v2) => SureClickMachine.CloudUpload = v2, value, "CloudUpload"); }
        }

        [ManagementConfiguration]
        [ManagementQualifier("Description", Value = "No longer used")]
        public bool ShowSecureBrowser
        {
            get { return false; }
            set { }
        }

        [ManagementConfiguration]
        [ManagementQualifier("Description", Value = "Is the Disable button shown in the UI?")]
        public bool ShowDisableButton
        {
            get { return TryGet(() => SureClickMachine.ShowDisableButton, "ShowDisableButton"); }
            set { TrySet((v2) => SureClickMachine.ShowDisableButton = v2, value, "ShowDisableButton"); }
        }

        [ManagementConfiguration]
        [ManagementQualifier("Description", Value = "No longer used")]
        public bool AlwaysPromptToUseSecureBrowser
        {
            get { return false; }
            set { }
        }

        [ManagementConfiguration]
        [ManagementQualifier("Description", Value = "Is the logging enabled?")]
        public bool Logging
        {
            get { return TryGet(() => SureClickMachine.Logging, "Logging"); }
            set { TrySet((v2) => SureClickMachine.Logging = v2, value, "Logging"); }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Machine fingerprint")]
        public string Fingerprint
        {
            // Fingerprint is a string, so a failed read returns null from TryGet rather than an
            // empty string.
            get { return TryGet(() => SureClickMachine.Fingerprint, "Fingerprint"); }
        }

        #endregion
    }
}
