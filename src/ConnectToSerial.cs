/*
 * A console command that checks a serial port name against the ports present on the machine and
 * checks for a positive baud rate. It then hands the plugin a factory that builds a SerialServer.
 * Errors and usage text are returned as the command's reply.
 */
using System.IO.Ports;
using UI.Console;
using System.Linq;
using Railloader;

namespace SerialTrafficControl
{
    [ConsoleCommand("/stc-serial", "Connects to a serial port to start sending/receiving CTC messages")]
    class ConnectToSerial : IConsoleCommand
    {
        public string Execute(string[] components)
        {
            // components[0] is the command itself, so a port and a rate need three entries.
            if (components.Length < 3)
            {
                return "Usage: /stc-serial <SERIAL PORT NAME> <BAUDRATE>. Use quotes (\") or apostrophes (') for devices with spaces.\n" +
                    "Available ports:\n" +
                    string.Join("\n", SerialPort.GetPortNames().Select(s => "- " + s));
            }

            var portName = components[1];
            if (!SerialPort.GetPortNames().Contains(portName))
            {
                return "Port '" + portName + "' not found.";
            }

            if (!int.TryParse(components[2], out var baudrate) || baudrate <= 0)
            {
                return "Invalid bitrate '" + components[2] + "'";
            }

            // Passes a factory rather than a server, so StartServer decides when construction
            // happens.
            SerialTrafficControlPlugin.Shared.StartServer(() => new SerialServer(portName, baudrate));
            return "Serial started";
        }
    }
}
