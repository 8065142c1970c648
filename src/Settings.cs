/*
 * Options persisted by the plugin: start mode, and serial and TCP connection values.
 */
namespace SerialTrafficControl;

internal class Settings
{
    public enum StartModes
    {
        /// <summary>
        /// Default value, so new settings never auto-start.
        /// </summary>
        None,
        Serial,
        TCP
    }

    public StartModes StartMode { get; set; }
    public string? SerialPortName { get; set; }
    public int SerialBaudrate { get; set; } = 9600;
    public int TCPPort { get; set; } = 5000;
}
