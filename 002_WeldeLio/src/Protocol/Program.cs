/*
 * Runs the helper process that exchanges messages with the browser extension over standard input
 * and output. Main hooks crash logging and loads BrChannel, DeviceServicePerUser and the config
 * observer library. It then builds the protocol chain (pipe, reader, decoder, writer, logger and
 * router) and the feature handlers that are given the router and the writer. Dispatcher.Run pumps
 * the main thread until end of input, a pipe error or an unhandled dispatcher exception calls
 * InvokeShutdown. Exceptions inside the config library's scope also set
 * Browser.SBX.State.HasError, and any exception that escapes Main's body is logged and ends the
 * process with exit code 1.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Utils;

namespace WeldeLio
{
    class Program
    {
        const string msgBoxTitle = "WeldeLio";

        /// <summary>
        /// Swallows failures of the logger itself, so reporting a fatal error never throws a second
        /// exception from a catch block or event handler.
        /// </summary>
        static void LogFatalException(Exception error)
        {
            try
            {
                LogUtils.LogException(error);
            }
            catch (Exception)
            {
                // Ignored
            }
        }
        
        static void EnableCrashDumps()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
            {
                // ExceptionObject is typed object; a value that is not an Exception is ignored and
                // nothing is logged.
                var exception = eventArgs.ExceptionObject as Exception;

                if (exception != null)
                {
                    LogFatalException(exception);
                }
            };
        }

        static Optional<bool> StartedBySecureBrowser(EnvVars envVars)
        {
            try
            {
                // Only the exact string "1" counts as true and any other value gives false; an
                // unset variable throws KeyNotFoundException and yields None.
                return envVars["BRCHROME"] == 1.ToString();
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                return Optional<bool>.None();
            }
        }

        static void Main(string[] args)
        {
            EnableCrashDumps();
            ProcessUtils.RemoveCurrentDirFromDllSearchOrder();

            LogUtils.Initialize(msgBoxTitle);
            LogUtils.Log("WeldeLio.exe has started");

            try
            {
                var brChannel = BrChannel.Load();
                var deviceServicePerUser = DeviceServicePerUser.Load();
            
                var envVars = new EnvVars();
                var mainThreadDispatcher = Dispatcher.CurrentDispatcher;
                using (var configObsLib = ConfigObserverLib.Load(mainThreadDispatcher))
                {
                    LoggingConfigManager.Initialize(configObsLib);
                    // Cleared at startup and set back to true by the catch below if anything
                    // inside this block fails.
                    configObsLib.SetBoolProperty("Browser.SBX.State.HasError", false);
                    // The environment variable is checked first, the config library's own
                    // StartedBySecureBrowser is combined with it through Unless, and GetValueOr
                    // supplies false as the final fallback.
                    var secureBrowserStarted = StartedBySecureBrowser(envVars)
                        .Unless(() => configObsLib.StartedBySecureBrowser())
                        .GetValueOr(false);
                    try
                    {
                        var configReader = new ConfigReader(envVars, configObsLib, secureBrowserStarted);

                        using (var pipe = new MessagePipe(Console.OpenStandardInput(), Console.OpenStandardOutput(), mainThreadDispatcher))
                        {
                            // Handled is not set, so after logging and shutdown the exception
                            // still leaves Dispatcher.Run and reaches the catch blocks below.
                            mainThreadDispatcher.UnhandledException += (sender, eventArgs) =>
                            {
                                LogUtils.Log("UnhandledException");
                                LogFatalException(eventArgs.Exception);

                                Funcs.Try(() => mainThreadDispatcher.InvokeShutdown());
                            };      
                
                            pipe.OnMessagePipeError += (error) =>
                            {
                                LogUtils.Log("OnMessagePipeError");
                                LogFatalException(error);

                                // Funcs.Try wraps the shutdown here; the OnInputClosed handler
                                // below calls InvokeShutdown directly.
                                Funcs.Try(() => mainThreadDispatcher.InvokeShutdown());
                            };
                            {
                                pipe.OnInputClosed += ()  =>
                                {
                                    LogUtils.Log("OnInputClosed");

                                    // Without this shutdown the helper can be left running indefinitely.
                                    mainThreadDispatcher.InvokeShutdown();
                                };
                                // Order matters: the decoder subscribes to the reader, the writer
                                // to the decoder's handshake event, the logger to the decoder and
                                // the writer, and the router to the decoder. All of them must
                                // exist before Start so that no message is missed.
                                var messageReader = new MessageReader(pipe);
                                var messageDecoder = new MessageDecoder(messageReader);
                                var messageWriter = new MessageWriter(pipe, messageDecoder);
                                var messageLogger = new MessageLogger(messageDecoder, messageWriter);
                                var messageRouter = new MessageRouter(messageDecoder);
                                messageRouter.OnUnhandledMessage += (message) =>
                                {
                                    LogUtils.Log(String.Format("Unhandled message type: {0}", message.MessageType));
                                };
                                // Heartbeats are echoed back unchanged; if the negotiated version
                                // does not support HeartbeatV10, WriteMessage throws and the
                                // exception surfaces in MessageDecoder as a decode failure.
                                messageRouter.RegisterMessageHandler(Message.Types.HeartbeatV10, message =>
                                {
                                    messageWriter.WriteMessage(message);
                                    return true;
                                });
      
                                var downloadHandler = new DownloadHandler(mainThreadDispatcher, deviceServicePerUser, messageRouter, messageWriter);
                                var isFileUrlTrustedRequestHandler = new IsFileUrlTrustedRequestHandler(deviceServicePerUser, messageRouter, messageWriter);
                                var browserInfoHandler = new BrowserInfoHandler(configObsLib, secureBrowserStarted);
                                var browserLauncher = new BrowserLauncher(brChannel, deviceServicePerUser,configObsLib, messageRouter, messageWriter, browserInfoHandler);

                                var urlFilteringMessageHandler = new UrlFilteringMessageHandler(browserInfoHandler, brChannel, messageRouter);

                                var userOriginHandler = new UserOriginHandler(configObsLib, messageRouter);
                                var dormantHandler = new DormantHandler(configObsLib, messageRouter);
                                var configRequestHandler = new ConfigRequestHandler(deviceServicePerUser, configReader, messageWriter, messageRouter, browserInfoHandler);
                                var enabledFeaturesRequestHandler = new EnabledFeaturesRequestHandler(configReader, messageRouter, messageWriter);
                                var logMessageHandler = new LogMessageHandler(messageRouter);
                                using (var identityProtectionMessageHandler = new IdentityProtectionMessageHandler(browserInfoHandler, brChannel, configObsLib, configReader, messageRouter, messageWriter, pipe, mainThreadDispatcher))
                                {
                                    // Start requests the first read, whose completion is posted to
                                    // this dispatcher through BeginInvoke and runs only once
                                    // Dispatcher.Run is pumping; Run blocks until InvokeShutdown.
                                    messageReader.Start();
                                    Dispatcher.Run();
                                }
                            }
                        }
                    }
                    catch
                    {
                        // Records the failure in the config library before rethrowing to the outer
                        // catch.
                        configObsLib.SetBoolProperty("Browser.SBX.State.HasError", true);
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                LogFatalException(e);
                // Exit code 1 is how a failure shows to the parent process; a normal shutdown
                // returns from Main.
                Environment.Exit(1);
            }
        }
    }
}
