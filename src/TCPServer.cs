/*
 * Listens on loopback and serves clients one after another, passing each received line to
 * ProcessLine and writing outgoing commands back as newline-terminated text. The constructor
 * starts the listener and launches the accept loop in the background. ProtocolId is cleared for
 * every new connection, and both send methods do nothing until a writer exists and ProtocolId is
 * set again.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SerialTrafficControl
{
    /// <summary>
    /// Line-based TCP server on the loopback interface that serves one client at a time.
    /// </summary>
    class TCPServer : BaseServer
    {
        readonly TcpListener server;
        /// <summary>
        /// Replaced on each new connection and still refers to the previous client's stream after
        /// it disconnects, since the send methods check only for null.
        /// </summary>
        StreamWriter writer;

        public TCPServer(int port)
        {
            server = new TcpListener(IPAddress.Loopback, port);
            server.Start();
            // Not awaited, so the loop runs in the background and the constructor returns as soon
            // as the listener is started.
            RunAsync(CancellationToken);
        }

        async Task RunAsync(CancellationToken ct)
        {
            Logger.Information("Beginning TCP read.");
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    ProtocolId = null;
                    using var c = await server.AcceptTcpClientAsync();
                    Logger.Information("Client connected");
                    var sr = new StreamReader(c.GetStream());
                    writer = new StreamWriter(c.GetStream());
                    while (!ct.IsCancellationRequested)
                    {
                        // WaitAsync lets cancellation interrupt a read that is blocked waiting for
                        // data.
                        var line = await sr.ReadLineAsync().WaitAsync(ct);
                        ProcessLine(line);
                    }
                }
                catch (ObjectDisposedException) when (ct.IsCancellationRequested)
                {
                    break;
                }
                catch (OperationCanceledException) when (ct.IsCancellationRequested)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Any other failure, such as a dropped connection, is logged and the outer
                    // loop goes back to accepting the next client.
                    Logger.Error(ex, "An error occurred in the TCP connection: {Message}", ex.Message);
                }
                Logger.Information("Client disconnected");
            }
        }

        protected override void SendCommand(char commandType, string target, int parameter)
        {
            if (writer == null || ProtocolId == null)
            {
                return;
            }
            Logger.Debug("SEND: {Command}", $"{commandType}{target}{parameter}");
            // For example, commandType 'S', target "A1" and parameter 5 send the line "SA15";
            // flushing makes it leave immediately.
            writer.WriteLine($"{commandType}{target}{parameter}");
            writer.Flush();
        }

        protected override void SendRawCommand(char commandType, string parameter)
        {
            if (writer == null || ProtocolId == null)
            {
                return;
            }
            Logger.Debug("SEND: {Command}", $"{commandType}{parameter}");
            writer.WriteLine($"{commandType}{parameter}");
            writer.Flush();
        }

        protected override void OnDisposed()
        {
            // Stopping the listener interrupts a pending accept, and the loop ends only if the
            // token is already cancelled.
            server.Stop();
        }
    }
}
