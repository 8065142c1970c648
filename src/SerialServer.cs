/*
 * Talks to a device over a serial port. Each command is written as a single text line. A
 * background loop reads lines and hands them to the base class's ProcessLine until cancellation is
 * requested or the port closes.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using SerialTrafficControl;
using UI.Console;

namespace SerialTrafficControl;

internal class SerialServer : BaseServer
{
    private readonly SerialPort connection;

    public SerialServer(string portName, int baudrate)
    {
        connection = new(portName, baudrate);
        connection.Open();
        // Not awaited: the read loop runs on its own while the constructor returns, and the port
        // must already be open for the loop to start.
        this.ReadAsync(this.CancellationToken);
    }

    protected override void SendRawCommand(char commandType, string parameter)
    {
        var cmd = $"{commandType}{parameter}";
        Logger.Debug("WRITE: {cmd:l}", cmd);
        connection?.WriteLine(cmd);
    }

    private async Task ReadAsync(CancellationToken ct)
    {
        Logger.Information("Beginning serial read.");
        var reader = new System.IO.StreamReader(connection.BaseStream);

        while (!ct.IsCancellationRequested && connection.IsOpen)
        {
            try
            {
                // WaitAsync lets cancellation end the wait even while no line arrives; the pending
                // read itself is not stopped.
                this.ProcessLine(await reader.ReadLineAsync().WaitAsync(ct));
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "An error occurred while talking over serial: {Message}", ex.Message);
                // The pause keeps a repeatedly failing port from spinning the loop at full speed.
                await Task.Delay(50);
            }
        }

        Logger.Information("Ending serial connection.");
    }



    protected override void SendCommand(char commandType, string target, int parameter)
    {
        // The three parts are written back to back, so type 'S', target "02" and parameter 1 go
        // out as S021, followed by the port's NewLine.
        var cmd = $"{commandType}{target}{parameter}";
        Logger.Debug("WRITE: {cmd:l}", cmd);
        connection?.WriteLine(cmd);

    }

    protected override void OnDisposed()
    {
        connection.Close();
    }
}
