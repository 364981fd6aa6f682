/*
 * Moves raw bytes between an input and an output stream on two background DispatcherThreads and
 * reports results back on the main dispatcher. Read fills a buffer of exactly the requested size
 * on the reader thread, then calls the caller's callback and OnBytesRead on the main thread. Write
 * copies bytes out on the writer thread and raises OnBytesWritten on the main thread. End of
 * input, and an IOException or NotSupportedException from either side, surface as OnInputClosed,
 * while errors the dispatcher threads report become OnMessagePipeError. Every event is raised
 * through BeginInvoke, so subscribers run on the main thread.
 */
using System;
using System.Windows.Threading;
using System.IO;

namespace WeldeLio
{
    public sealed class MessagePipe : IMessagePipe, IDisposable
    {
        public event OnBytesRead OnBytesRead;
        public event OnBytesWritten OnBytesWritten;
        public event OnInputClosed OnInputClosed;
        public event OnMessagePipeError OnMessagePipeError;

        private Stream In { get; }
        private Stream Out { get; }
        private Dispatcher MainThreadDispatcher { get; }
        private DispatcherThread ReaderThread { get; }
        private DispatcherThread WriterThread { get; }

        public MessagePipe(Stream input, Stream output, Dispatcher mainThreadDispatcher)
        {
            MainThreadDispatcher = mainThreadDispatcher;
            In = input;
            Out = output;
            ReaderThread = new DispatcherThread("ReaderThread");
            // Both threads report through the same handler, so a subscriber cannot tell which side
            // failed.
            ReaderThread.OnDispatcherError += InvokeOnMessagePipeError;
            WriterThread = new DispatcherThread("WriterThread");
            WriterThread.OnDispatcherError += InvokeOnMessagePipeError;
        }

        private void InvokeOnMessagePipeError(Exception error)
        {
            RunOnMainThread(() =>
            {
                if (OnMessagePipeError != null)
                {
                    OnMessagePipeError(error);
                }
            });
        }

        private void RunOnMainThread(Action action)
        {
            // BeginInvoke only queues the action; it runs once the main dispatcher is pumping,
            // which Program starts with Dispatcher.Run.
            MainThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }

        private void RunOnReaderThread(Action action)
        {
            ReaderThread.RunOnThread(action);
        }

        private void RunOnWriterThread(Action action)
        {
            WriterThread.RunOnThread(action);
        }

        private void RunOnInputClosed()
        {
            RunOnMainThread(() =>
            {
                if (OnInputClosed != null)
                {
                    OnInputClosed();
                }
            });
        }

        public void Read(int nBytesToRead, Action<byte[]> onBytesRead)
        {
            RunOnReaderThread(() =>
            {
                try
                {
                    // Loops because Stream.Read may return fewer bytes than asked: asking for 10
                    // and getting 6 then 4 leaves dstOffset at 10 and nBytesToRead at 0. A request
                    // for 0 bytes skips the loop and delivers an empty array.
                    var buffer = new byte[nBytesToRead];
                    int dstOffset = 0;
                    while (nBytesToRead > 0)
                    {
                        var bytesRead = In.Read(buffer, dstOffset, nBytesToRead);
                        // A partly filled buffer is dropped here and the callback is never
                        // invoked, so a caller waiting on it, such as MessageReader, simply stops.
                        if (bytesRead == 0)
                        {
                            // EOF
                            RunOnInputClosed();
                            return;
                        }

                        dstOffset += bytesRead;
                        nBytesToRead -= bytesRead;
                    }

                    RunOnMainThread(() =>
                    {
                        // The caller's callback runs before OnBytesRead subscribers for the same
                        // buffer.
                        onBytesRead(buffer);

                        if (OnBytesRead != null)
                        {
                            OnBytesRead(buffer);
                        }
                    });
                }
                catch (IOException)
                {
                    RunOnInputClosed();
                }
                catch (NotSupportedException)
                {
                    RunOnInputClosed();
                }
            });
        }

        public void Write(byte[] buffer, int count)
        {
            RunOnWriterThread(() =>
            {
                try
                {
                    int offset = 0;
                    Out.Write(buffer, offset, count);

                    RunOnMainThread(() =>
                    {
                        if (OnBytesWritten != null)
                        {
                            OnBytesWritten();
                        }
                    });
                }
                catch (IOException)
                {
                    // A failed write is reported as closed input, the same signal a read failure
                    // gives.
                    RunOnInputClosed();
                }
                catch (NotSupportedException)
                {
                    RunOnInputClosed();
                }
            });
        }
        
        /// <summary>
        /// Swallows every exception so one failing resource does not stop the rest of Dispose.
        /// </summary>
        private static void TryDispose(IDisposable disposable)
        {
            try
            {
                disposable.Dispose();
            }
            catch (Exception)
            {
            }
        }
        public static void TryClose(Stream stream)
        {
            try
            {
                stream.Close();
            }
            catch (Exception)
            {
            }
        }

        #region IDisposable
        /// <summary>
        /// Streams are closed and disposed before the threads, output before input; each step is
        /// attempted even if an earlier one throws.
        /// </summary>
        public void Dispose()
        {
            TryClose(Out);
            TryClose(In);
            TryDispose(Out);
            TryDispose(In);
            TryDispose(WriterThread);
            TryDispose(ReaderThread);
        }
        #endregion
    }
}
