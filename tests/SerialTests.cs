/*
 * This test runs the console host as a separate process under mono, with a modem-line library
 * preloaded. Socat creates a pty pair whose one end is linked at /dev/ttyUSBstc and whose other
 * end is socat's own stdin and stdout, which play the panel. The test types commands into the
 * host's input and waits for its answers, then talks to the panel side through socat. Dispose
 * kills both processes and removes the link and the settings folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Tests;

/// <summary>
/// The host under the modem-line library, with a socat pty pair whose far end is this panel.
/// Linking the port under /dev/ttyUSB* needs root.
/// </summary>
public class SerialTests : IDisposable
{
    private const string Port = "/dev/ttyUSBstc";
    private readonly string folder = Path.Combine(Path.GetTempPath(), "stc-" + Guid.NewGuid());
    private readonly Process socat;
    private readonly Process host;

    public SerialTests()
    {
        Directory.CreateDirectory(folder);
        socat = Start("socat", $"pty,raw,echo=0,link={Port} STDIO");
        // Socat creates the link a little after it starts, so the test waits for it for up to 5
        // seconds.
        SpinWait.SpinUntil(() => File.Exists(Port), 5000);
        var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
        // This climbs from the test binaries to the first folder holding "stubs", where the
        // preloaded library is kept.
        while (!Directory.Exists(Path.Combine(root.FullName, "stubs")))
        {
            root = root.Parent;
        }
        // The settings folder is passed as the host's first argument, so the host keeps its
        // settings there.
        var host = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe")}\" \"{folder}\"");
        host.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(root.FullName, "stubs", "serial", "libmodemlines.so");
        this.host = Start(host);
    }

    private static Process Start(string file, string arguments) => Start(new ProcessStartInfo(file, arguments));

    private static Process Start(ProcessStartInfo info)
    {
        // Redirecting the standard streams requires UseShellExecute to be false.
        info.UseShellExecute = false;
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        return Process.Start(info);
    }

    private static string ReadUntil(Process process, Func<string, bool> match)
    {
        // Reading on a task lets the wait give up after 10 seconds. The task returns the first
        // matching line, or null when the output ends.
        var read = Task.Run(() =>
        {
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && !match(line))
            {
            }
            return line;
        });
        Assert.True(read.Wait(10000), "timed out");
        return read.Result;
    }

    private void Answers(string command, string answer)
    {
        host.StandardInput.WriteLine(command);
        // Log lines that come before the answer are skipped.
        Assert.Equal(answer, ReadUntil(host, line => line == answer));
    }

    [Fact]
    public void SerialPanelGetsLampsAndLabelsAndSetsKnobs()
    {
        // With no arguments the command lists the ports, one line each, prefixed with "- ".
        Answers("/stc-serial", "- " + Port);
        Answers("/stc-serial /dev/nosuch 9600", "Port '/dev/nosuch' not found.");
        Answers($"/stc-serial {Port} abc", "Invalid bitrate 'abc'");
        Answers($"/stc-serial {Port} 9600", "Serial started");

        host.StandardInput.WriteLine("label a 1 2 Yard");
        Answers("show", "marker-a = {x: 1, y: 2, text: Yard}");
        // Under G1 the lamp lines come first and the label last. The count includes the L line
        // itself, and no "G002" line comes in between.
        socat.StandardInput.WriteLine("G1");
        var lines = 0;
        var label = ReadUntil(socat, line =>
        {
            lines++;
            return line.StartsWith("L");
        });
        Assert.Equal(PanelTests.LampCount + 1, lines);
        Assert.Equal((1, 1f, 2f, "Yard"), World.DecodeLabel(label));

        socat.StandardInput.WriteLine("S011");
        // The knob set from the panel is echoed back to the panel.
        Assert.Equal("S011", ReadUntil(socat, line => line.StartsWith("S01")));
    }

    public void Dispose()
    {
        foreach (var process in new[] { host, socat })
        {
            process.Kill();
            process.WaitForExit();
        }
        File.Delete(Port);
        Directory.Delete(folder, true);
    }
}
