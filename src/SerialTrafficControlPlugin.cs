/*
 * Runs the mod's lifecycle. It loads settings, registers the serial and TCP console commands,
 * auto-starts the configured server when properties restore, and disposes that server when the map
 * unloads. It also draws the settings tab, where the user picks a start mode and connection values
 * and can start a server by hand.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game;
using Game.Events;
using GalaSoft.MvvmLight.Messaging;
using HarmonyLib;
using JetBrains.Annotations;
using Railloader;
using UI;
using UI.Builder;
using UI.Console;
using UnityEngine;
using Track;

using Logger = Serilog.Log;

namespace SerialTrafficControl;

[UsedImplicitly]
public class SerialTrafficControlPlugin : SingletonPluginBase<SerialTrafficControlPlugin>, IModTabHandler
{
    private readonly IModdingContext moddingContext;
    private readonly IModDefinition definition;

    internal BaseServer? Server { get; private set; }
    internal Settings Settings { get; private set; }

    public SerialTrafficControlPlugin(IModdingContext moddingContext, IModDefinition definition)
    {
        this.moddingContext = moddingContext;
        this.definition = definition;

        // Falls back to default settings (no auto-start, 9600 baud, port 5000) when nothing has
        // been saved.
        Settings = moddingContext.LoadSettingsData<Settings>(definition.Id) ?? new();
        moddingContext.RegisterConsoleCommand(new ConnectToSerial());
        moddingContext.RegisterConsoleCommand(new ConnectToTCP());

        Messenger.Default.Register<PropertiesDidRestore>(this, OnPropertiesDidRestore);
        Messenger.Default.Register<MapWillUnloadEvent>(this, OnMapWillUnload);
    }

    private void OnPropertiesDidRestore(PropertiesDidRestore restore)
    {
        try
        {
            switch (Settings.StartMode)
            {
                case Settings.StartModes.Serial:
                    // With Serial mode but no port chosen, nothing starts and no error is logged.
                    if (Settings.SerialPortName != null)
                    {
                        StartServer(() => new SerialServer(Settings.SerialPortName, Settings.SerialBaudrate));
                    }
                    break;
                case Settings.StartModes.TCP:
                    StartServer(() => new TCPServer(Settings.TCPPort));
                    break;
            }
        }
        catch (Exception ex)
        {
            Logger.ForContext<SerialTrafficControlPlugin>().Error(ex, "Could not auto-start server: {ExceptionMessage}", ex.Message);
        }
    }

    private void OnMapWillUnload(MapWillUnloadEvent ev)
    {
        Server?.Dispose();
        Server = null;
    }

    internal void StartServer(Func<BaseServer> factory)
    {
        // The current server is disposed before the next one is built, so a restart never leaves
        // two servers running side by side.
        Server?.Dispose();
        Server = factory();
    }

    public void ModTabDidOpen(UIPanelBuilder builder)
    {
        // mode
        var modes = Enum.GetValues(typeof(Settings.StartModes)).OfType<Settings.StartModes>().Select(s => s.ToString()).ToList();
        // The dropdown index is cast straight back to the enum; this works because GetValues lists
        // None, Serial and TCP in their value order 0, 1 and 2.
        builder.AddField("Auto-Start Type", builder.AddDropdown(modes, (int)Settings.StartMode, (int value) =>
        {
            Settings.StartMode = (Settings.StartModes)value;
            builder.Rebuild();
        }));

        // startup
        builder.AddSection("Options", section =>
        {
            if (Settings.StartMode == Settings.StartModes.None)
            {
                section.AddLabel("Game will not auto-start.");
                return;
            }

            if (Settings.StartMode == Settings.StartModes.Serial)
            {
                var ports = SerialPort.GetPortNames().ToList();
                ports.Insert(0, "Select a port");

                int p = ports.IndexOf(Settings.SerialPortName);
                // A saved port that is no longer present shows the placeholder, but Settings keeps
                // the old name until the user picks another.
                if (p == -1) p = 0;

                section.AddField("Port-Name", section.AddDropdown(ports, p, (int v) =>
                {
                    // Index 0 is the inserted placeholder, so selecting it clears the port and
                    // disables Start Server.
                    if (v == 0)
                    {
                        Settings.SerialPortName = null;
                    }
                    else
                    {
                        Settings.SerialPortName = ports[v] ;
                    }

                    section.Rebuild();
                }));

                section.AddField("Baudrate", section.AddInputFieldValidated(Settings.SerialBaudrate.ToString(), (v) =>
                {
                    Settings.SerialBaudrate = int.Parse(v);
                }, "^[0-9]+$", null, null));

                section.AddButton("Start Server", () =>
                {
                    StartServer(() => new SerialServer(Settings.SerialPortName, Settings.SerialBaudrate));
                }).Disable(Settings.SerialPortName == null);
            }
            else if (Settings.StartMode == Settings.StartModes.TCP)
            {
                section.AddField("Port", section.AddInputFieldValidated(Settings.TCPPort.ToString(), (v) =>
                {
                    Settings.TCPPort = int.Parse(v);
                }, "^[0-9]+$", null, null));

                section.AddButton("Start Server", () =>
                {
                    StartServer(() => new TCPServer(Settings.TCPPort));
                });
            }
        });
    }


    public void ModTabDidClose()
    {
        // Tab edits are persisted only here, when the tab closes.
        moddingContext.SaveSettingsData(definition.Id, Settings);
    }
}

internal static class TaskExtensions
{
    public static async Task<T> WaitAsync<T>(this Task<T> task, CancellationToken cancellationToken)
    {
        // A finished task or a token that can never fire needs no race, so the task is awaited
        // directly.
        if (task.IsCompleted || !cancellationToken.CanBeCanceled)
        {
            return await task;
        }

        if (cancellationToken.IsCancellationRequested)
        {
            return await Task.FromCanceled<T>(cancellationToken);
        }

        // The infinite delay completes only when the token cancels, so WhenAny returns either on
        // task completion or on cancellation.
        await Task.WhenAny(task, Task.Delay(-1, cancellationToken));
        cancellationToken.ThrowIfCancellationRequested();
        // The task has finished at this point; a faulted task raises AggregateException here
        // instead of its inner exception.
        return task.Result;
    }
}
