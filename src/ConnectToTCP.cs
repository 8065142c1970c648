/*
 * A console command that checks for a TCP port number from 1 to 65535. It then has the plugin
 * start a TCPServer listening on that port.
 */
using System.IO.Ports;
using UI.Console;
using Track.Signals;
using Game.State;
using Game.Messages;
using Railloader;

namespace SerialTrafficControl
{
    [ConsoleCommand("/stc-tcp", "Opens a TCP server on the specified port to send/receive CTC messages")]
    class ConnectToTCP: IConsoleCommand
    {
        public string Execute(string[] components)
        {
            if (components.Length < 2)
            {
                return "/stc-tcp <PORT>";
            }

            if(!int.TryParse(components[1], out int port) || port <= 0 || port > 65535)
            {
                return "Invalid port number.";
            }

            // The server is built by the factory inside StartServer, not here.
            SerialTrafficControlPlugin.Shared.StartServer(()=> new TCPServer(port));

            return "TCP started.";
        }
    }
}
