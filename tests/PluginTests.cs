/*
 * These tests check the plugin's settings. A saved TCP start mode starts the server when a map's
 * properties are restored, and unloading the map stops it. The mod tab switches between start
 * modes, starts a server and saves the choices when it closes; a newly loaded plugin then reads
 * them back.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Game.Events;
using GalaSoft.MvvmLight.Messaging;
using SerialTrafficControl;
using UI.Builder;
using Xunit;

namespace Tests;

public class PluginTests : IDisposable
{
    private readonly World world = new();
    private readonly int port = World.FreePort();

    public void Dispose() => world.Dispose();

    [Fact]
    public void SavedTcpSettingsStartOnMapLoadAndStopOnUnload()
    {
        // With no settings file, a map load starts no server.
        Messenger.Default.Send(new PropertiesDidRestore());
        Assert.Null(world.Plugin.Server);

        // The file name is the one ModdingContext builds for the id "SerialTrafficControl".
        File.WriteAllText(Path.Combine(world.Folder, "SerialTrafficControl.json"), $"{{\"StartMode\": \"TCP\", \"TCPPort\": {port}}}");
        // After the reset, the load event reaches only the plugin loaded next.
        Messenger.Reset();
        world.LoadPlugin();
        Messenger.Default.Send(new PropertiesDidRestore());
        // Connecting and closing at once shows that the server is listening.
        new Panel(port).Dispose();

        Messenger.Default.Send(new MapWillUnloadEvent());
        Assert.Null(world.Plugin.Server);
        // After unload, nothing listens on the port, so connecting throws.
        Assert.Throws<SocketException>(() => new Panel(port));
    }

    [Fact]
    public void ModTabChoosesTheServerStartsItAndSavesOnClose()
    {
        var tab = new UIPanelBuilder(world.Plugin.ModTabDidOpen);
        tab.Rebuild();
        Assert.Equal("label 'Game will not auto-start.'", tab.Controls[2].ToString());

        // Option 1 shows the serial options: a port dropdown, a Baudrate input starting at 9600
        // and a Start Server button that is disabled here.
        tab.Controls[0].Pick(1);
        var controls = tab.Controls;
        Assert.Equal(["dropdown 'Auto-Start Type'", "section 'Options'", "dropdown 'Port-Name'", "input 'Baudrate'", "button 'Start Server'"],
            controls.ConvertAll(c => $"{c.Kind} '{c.Label}'"));
        Assert.True(controls[4].Disabled);
        Assert.Equal("input 'Baudrate' = 9600", controls[3].ToString());
        // The field's pattern refuses "96x" and accepts "19200".
        Assert.False(controls[3].Type("96x"));
        Assert.True(controls[3].Type("19200"));

        // Option 2 switches to TCP. Its Port input starts at 5000, and clicking Start Server
        // starts a server on the typed port.
        tab.Controls[0].Pick(2);
        controls = tab.Controls;
        Assert.Equal("input 'Port' = 5000", controls[2].ToString());
        Assert.True(controls[2].Type(port.ToString()));
        controls[3].Click();
        new Panel(port).Dispose();

        // Closing the tab saves the settings. The baudrate typed under the serial options is kept
        // even though the mode is now TCP.
        world.Plugin.ModTabDidClose();
        world.Plugin.Server!.Dispose();
        var settings = world.LoadPlugin().Settings;
        Assert.Equal((Settings.StartModes.TCP, port, 19200), (settings.StartMode, settings.TCPPort, settings.SerialBaudrate));
    }
}
