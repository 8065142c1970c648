/*
 * Each test builds its own World, which holds a fresh settings folder, a panel game object whose
 * KeyValueObject carries the CTC keys, a CTCPanelController and a SignalStorage object, and a
 * plugin constructed over them with the manifest copied next to the test binaries. Panel is the
 * remote side, a line-based TCP client. DecodeLabel reads a label line: "L" followed by base64 of
 * an Int32 id, two Singles and a BinaryWriter length-prefixed string. Tests are not run in
 * parallel, since the messenger, the console and the live-object list are shared by every World.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GalaSoft.MvvmLight.Messaging;
using KeyValue.Runtime;
using Railloader;
using SerialTrafficControl;
using Track.Signals;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// The world that the mod looks for, and the mod loaded into it as the loader does.
/// </summary>
sealed class World : IDisposable
{
    /// <summary>
    /// A folder per World keeps one test's settings file out of the next test's. Dispose deletes it
    /// recursively.
    /// </summary>
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "stc-" + Guid.NewGuid());
    public readonly KeyValueObject State;
    public SerialTrafficControlPlugin Plugin { get; private set; }

    public World()
    {
        Directory.CreateDirectory(Folder);
        // Reset replaces the default messenger, so handlers registered by plugins of earlier tests
        // receive none of this test's events.
        Messenger.Reset();
        var panel = new GameObject();
        State = panel.AddComponent<KeyValueObject>();
        // Objects of earlier Worlds stay in UnityEngine's live list. A fresh id keeps
        // StateManager.ApplyLocal, which writes to every object with a matching id, away from
        // their state.
        State.RegisteredId = Guid.NewGuid().ToString();
        // The controller's constructor sets Shared, so the newest one, this World's, is the one
        // found there.
        panel.AddComponent<CTCPanelController>();
        new GameObject().AddComponent<SignalStorage>();
        Plugin = LoadPlugin();
    }

    /// <summary>
    /// Tests call this again to get a new plugin that reads what an earlier one saved in Folder.
    /// </summary>
    public SerialTrafficControlPlugin LoadPlugin() => Plugin = new SerialTrafficControlPlugin(new ModdingContext(Folder),
        ModDefinition.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Definition.json")));

    /// <summary>
    /// Port 0 lets the OS choose a free port, which is released again so the server under test can
    /// bind it.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        // Server is null when no test step started one.
        Plugin.Server?.Dispose();
        Directory.Delete(Folder, true);
    }

    public static (int Id, float X, float Y, string Text) DecodeLabel(string line)
    {
        Assert.StartsWith("L", line);
        var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(line.Substring(1))));
        return (reader.ReadInt32(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadString());
    }
}

/// <summary>
/// A panel on the other end of the TCP server.
/// </summary>
sealed class Panel : IDisposable
{
    /// <summary>
    /// A Read that gets no line within 5 seconds throws instead of blocking the test.
    /// </summary>
    private readonly TcpClient client = new() { ReceiveTimeout = 5000 };
    private readonly StreamReader reader;
    private readonly StreamWriter writer;

    public Panel(int port)
    {
        client.Connect(IPAddress.Loopback, port);
        reader = new StreamReader(client.GetStream());
        // AutoFlush sends each line at once, without waiting for the buffer to fill.
        writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
    }

    public void Send(string line) => writer.WriteLine(line);

    public string Read() => reader.ReadLine();

    public void Dispose() => client.Close();
}
