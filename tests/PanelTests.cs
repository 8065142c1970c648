/*
 * These tests check the panel protocol over TCP. Each test starts the server with the console
 * command /stc-tcp on a free port and connects a Panel. A panel names its protocol with "G1" or
 * "G2". Under G2 it receives one line per lamp, followed by "G002". "S" and "C" lines carry two
 * target digits and a value, and set knobs and buttons. "T" lines report lamps, and "L" lines
 * carry labels in both directions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using KeyValue.Runtime;
using SerialTrafficControl;
using UI.Console;
using Xunit;

namespace Tests;

public class PanelTests : IDisposable
{
    /// <summary>
    /// One full-state line goes out for each GameToInterface entry whose kind is not 'C', plus one
    /// more for each 'T' entry. For example, entries of kinds S, T and C give 1 + 1 + 1 = 3.
    /// </summary>
    internal static readonly int LampCount = Constants.GameToInterface.Values.Count(v => v.Item2 != 'C')
        + Constants.GameToInterface.Values.Count(v => v.Item2 == 'T');

    private readonly World world = new();
    private readonly int port = World.FreePort();

    public void Dispose() => world.Dispose();

    /// <summary>
    /// This asserts the console's answer before connecting, then names the protocol before the test
    /// reads anything.
    /// </summary>
    private Panel Connect(string protocol = "G2")
    {
        Assert.Equal("TCP started.", GameConsole.Execute($"/stc-tcp {port}"));
        var panel = new Panel(port);
        panel.Send(protocol);
        return panel;
    }

    private static List<string> ReadFullState(Panel panel)
    {
        var lines = new List<string>();
        // The closing "G002" line is not included in the result. If it never comes, Read throws
        // after the 5-second timeout.
        for (var line = panel.Read(); line != "G002"; line = panel.Read())
        {
            lines.Add(line);
        }
        return lines;
    }

    [Fact]
    public void TcpPanelGetsTheFullStateAndLampChangesAndSetsKnobs()
    {
        Assert.Equal("TCP started.", GameConsole.Execute($"/stc-tcp {port}"));
        using var panel = new Panel(port);
        // Send returns before the server has handled the line, so the test polls the key for up to
        // 5 seconds. The knob is set even though no protocol has been named yet.
        panel.Send("S011");
        Assert.True(SpinWait.SpinUntil(() => world.State["knob-8"].IntValue == 1, 5000));
        panel.Send("G2");

        var lines = ReadFullState(panel);
        Assert.Equal(LampCount, lines.Count);
        Assert.Equal("T010", lines[0]);
        Assert.Contains("S011", lines);

        // Setting the direction key to 2 is reported as T012: the last digit carries the key's new
        // value.
        world.State["direction-an-e"] = Value.Int(2);
        Assert.Equal("T012", panel.Read());

        // A knob change made by the panel is echoed back to it, and the key then holds 0.
        panel.Send("S010");
        Assert.Equal("S010", panel.Read());
        Assert.Equal(0, world.State["knob-8"].IntValue);
    }

    [Fact]
    public void FullStateIsSentAtMostOnceASecond()
    {
        using var panel = Connect();
        ReadFullState(panel);
        // The S011 echo is the very next line, which shows that the G2 sent right after a full
        // state got no second full state.
        panel.Send("G2");
        panel.Send("S011");
        Assert.Equal("S011", panel.Read());
    }

    [Fact]
    public void PanelCommandsApplyOnlyToKnownTargetsAndDigits()
    {
        using var panel = Connect();
        ReadFullState(panel);

        // None of these three writes a key or sends a line: the first line read is the S011 echo,
        // and knob-8 is the only key.
        panel.Send("C010");
        panel.Send("S991");
        panel.Send("S01x");
        panel.Send("S011");
        Assert.Equal("S011", panel.Read());
        Assert.Equal(["knob-8"], world.State.Keys);

        // The button key holds a bool, which Value.ToString prints as "True". The S010 echo, read
        // next, shows that C011 sent no line of its own.
        panel.Send("C011");
        panel.Send("S010");
        Assert.Equal("S010", panel.Read());
        Assert.Equal("True", world.State["button-code-7-8"].ToString());
    }

    [Fact]
    public void TcpCommandAnswersBadArguments()
    {
        // With no port the command answers its usage. 0, values above 65535 and non-numbers are
        // refused, and no server is left running.
        Assert.Equal("/stc-tcp <PORT>", GameConsole.Execute("/stc-tcp"));
        Assert.Equal("Invalid port number.", GameConsole.Execute("/stc-tcp 0"));
        Assert.Equal("Invalid port number.", GameConsole.Execute("/stc-tcp 70000"));
        Assert.Equal("Invalid port number.", GameConsole.Execute("/stc-tcp abc"));
        Assert.Null(world.Plugin.Server);
    }

    [Theory]
    [InlineData("G1")]
    [InlineData("G2")]
    public void LabelsGoBothWaysFromProtocolOne(string protocol)
    {
        world.State["marker-a"] = Value.Dictionary(new() { ["x"] = Value.Float(1), ["y"] = Value.Float(2), ["text"] = Value.String("Yard") });
        using var panel = Connect(protocol);
        string line;
        // A marker that exists before connecting goes out with the initial state; lamp lines
        // before it are skipped.
        while (!(line = panel.Read()).StartsWith("L"))
        {
        }
        // Label ids follow the order in which markers appear: marker-a gets 1, marker-b gets 2.
        Assert.Equal((1, 1f, 2f, "Yard"), World.DecodeLabel(line));
        // Under G2 the label comes before "G002". Under G1 no "G002" follows.
        if (protocol == "G2")
        {
            Assert.Equal("G002", panel.Read());
        }

        world.State["marker-b"] = Value.Dictionary(new() { ["x"] = Value.Float(3), ["y"] = Value.Float(4), ["text"] = Value.String("Mill") });
        Assert.Equal((2, 3f, 4f, "Mill"), World.DecodeLabel(panel.Read()));

        // Removing a marker sends its id with NaN coordinates and empty text.
        world.State["marker-a"] = Value.Null;
        var (id, x, y, text) = World.DecodeLabel(panel.Read());
        Assert.True(id == 1 && float.IsNaN(x) && float.IsNaN(y) && text == "");

        // A label with id 9, which no marker has, is dropped without creating a key. Id 2 rewrites
        // marker-b and is echoed.
        panel.Send(EncodeLabel(9, 5, 6, "Nowhere"));
        panel.Send(EncodeLabel(2, 7, 8, "Mine"));
        Assert.Equal((2, 7f, 8f, "Mine"), World.DecodeLabel(panel.Read()));
        Assert.Equal("marker-b", Assert.Single(world.State.Keys));
        Assert.Equal("{x: 7, y: 8, text: Mine}", world.State["marker-b"].ToString());
    }

    private static string EncodeLabel(int id, float x, float y, string text)
    {
        var buffer = new MemoryStream();
        var writer = new BinaryWriter(buffer);
        writer.Write(id);
        writer.Write(x);
        writer.Write(y);
        writer.Write(text);
        return "L" + Convert.ToBase64String(buffer.ToArray());
    }
}
