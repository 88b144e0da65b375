/*
 * Passes string messages between copies of the application in one Windows session over a named
 * pipe, handing each received line to IInterProcessMessageAdaptor.Process. Listen starts a pipe
 * server on a pool thread, and its connection callback reads lines until the client closes. The
 * callback then starts a fresh server so the next sender can connect. Send opens a client on the
 * same pipe name, writes one line and closes. When configuration reports a Mac, no pipe is used:
 * Listen does nothing and Send hands the message straight to the adaptor in this process.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Velnelor.Desktop.Common.Configuration;
using Velnelor.Desktop.Common.Extensions;
using Velnelor.Desktop.Common.Logging;
using Velnelor.Desktop.Core.Adapters;
using Velnelor.Desktop.Core.IPC.Commands;
using Microsoft.Extensions.Logging;

namespace Velnelor.Desktop.Core.IPC
{
    public class InterProcessMessenger : IInterProcessMessenger
    {
        /// <summary>
        /// NamedPipeClientStream.Connect reads this as milliseconds, so a sender waits up to 20
        /// seconds for a listener.
        /// </summary>
        const int NameServerConnectTimeoutSeconds = 20000;
        const int MaxMessageLength = 255;
        private readonly IInterProcessMessageAdaptor _interProcessMessageAdaptor;
        private readonly bool _systemMac;
        /// <summary>
        /// Current server instance, replaced after each client disconnects and null while none
        /// exists; IsListening and Dispose both check it.
        /// </summary>
        private NamedPipeServerStream _namedPipeServer;
        private readonly ILogger _log = VelnelorDesktopLogger.GetALog<InterProcessMessenger>();
        private int _bufferSize;

        public InterProcessMessenger(IConfiguration configuration,IInterProcessMessageAdaptor interProcessMessageAdaptor)
        {
            _interProcessMessageAdaptor = interProcessMessageAdaptor;
            _systemMac = configuration.IsMac;
        }

        PipeSecurity GetPipeSecurity => null;

        #region listening
        public void Listen()
        {
            // IsListening counts a server as listening only while a client is connected to it.
            if (!_systemMac && !IsListening())
            {
                StartListeningOnNewThread();
            }
        }
      
#endregion

        #region sending

        public void Send(string s)
        {
            if (!_systemMac)
            {
                _log.LogDebug("OnSend");
                // Only IOException and TimeoutException, which includes a listener that never
                // accepts within the timeout, are logged and swallowed; other exceptions reach the
                // caller.
                try
                {
                    var pipeName = GetPipeName();
                    using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly))
                    {
                        client.Connect(NameServerConnectTimeoutSeconds);
                        _log.LogInformation("Client connected. - " + pipeName);
                        // Disposing the writer also disposes the client stream, and AutoFlush
                        // makes the line go out before that happens.
                        using (var writer = new StreamWriter(client))
                        {
                            writer.AutoFlush = true;
                            writer.WriteLine(s);
                        }
                        client.Close();
                    }
                    _log.LogInformation("sent " + s);
                }
                catch (IOException ex)
                {
                    _log.LogException(ex);
                }
                catch (TimeoutException ex)
                {
                    _log.LogException(ex);
                }
            }
            else
            {
                _log.LogDebug("processing " + s);
                _interProcessMessageAdaptor.Process(s);

            }

        }

        public void Send(IInterProcessCommand command)
        {
            // The listener splits input on line breaks, so JSON containing a newline would reach
            // the adaptor as several messages.
            Send(command.ToJson());
        }




        #endregion

        #region dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_namedPipeServer != null)
                {
                    // Disconnect applies only to a connected server, hence the check.
                    if (_namedPipeServer.IsConnected)
                        _namedPipeServer.Disconnect();
                    _namedPipeServer.Dispose();
                    _namedPipeServer = null;
                }
            }
        }

        #endregion

        #region privates
        private void StartListeningOnNewThread()
        {
            // Task.Run returns at once, and BeginWaitForConnection inside is itself asynchronous,
            // so the connection callback later runs on a pool thread.
            Task.Run(StartListening);
        }

        private void StartListening()
        {
            var pipeName = GetPipeName();
            _log.LogDebug("OnListen " + pipeName);

            _bufferSize = 1024;
            // Allows one server instance under this name, with 1024-byte in and out buffers.
            _namedPipeServer = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly, _bufferSize, _bufferSize);
            _namedPipeServer.BeginWaitForConnection(ListenConnectedCallback, _namedPipeServer);

        }

        private void ListenConnectedCallback(IAsyncResult iar)
        {
            _log.LogDebug("callback hit");
            var buffer = new byte[MaxMessageLength];
            try
            {
                var pipeName = GetPipeName();
                using (var pipeServer = (NamedPipeServerStream)iar.AsyncState)
                {
                    using (var reader = new StreamReader(pipeServer))
                    {
                        // The wait must be completed here before the reader touches the stream.
                        pipeServer.EndWaitForConnection(iar);
                        _log.LogDebug("End conn wait on " + pipeName);

                        string content;

                        // ReadLine returns null once the sending client closes its end, which ends
                        // the loop.
                        while ((content = reader.ReadLine()) != null)
                        {
                            _log.LogDebug("READ FROM " + pipeName + "- " + content + " l:" + buffer.Length);
                            _interProcessMessageAdaptor.Process(content);

                        }
                        // Clearing the field makes IsListening report false until the next server
                        // exists.
                        _namedPipeServer.Close();
                        _namedPipeServer = null;
                    }
                }
                _log.LogDebug("Re-Opening pipe for listening " + pipeName);
                // Each server instance serves one client, so a new one is created for the next
                // sender. After a caught exception below, the method only logs, and no new server
                // is started.
                StartListeningOnNewThread();
            }
            catch (IOException ex)
            {
                _log.LogException(ex);
            }
            catch (ObjectDisposedException ex)
            {
                _log.LogException(ex);
            }
            // Off Windows the pipe is a socket: a wait ended by Dispose throws this.
            catch (System.Net.Sockets.SocketException ex)
            {
                _log.LogException(ex);
            }
        }

        private bool IsListening()
        {
            return _namedPipeServer != null && _namedPipeServer.IsConnected;
        }

        private string GetPipeName()
        {
            // One pipe per Windows session, for example "velnelorDesktop-1", so copies in the same
            // session find each other and copies in other sessions do not.
            return "velnelorDesktop-" + System.Diagnostics.Process.GetCurrentProcess().SessionId;
        }
        #endregion
    }
}
