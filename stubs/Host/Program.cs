// The start: a console program that does the game's part. It builds the world that the mod looks
// for, loads the mod as the mod loader does, and reads commands from its input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Game.Events;
using KeyValue.Runtime;
using Railloader;
using Serilog;
using SerialTrafficControl;
using Track.Signals;
using UI.Builder;
using UI.Console;
using UnityEngine;

Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Console().CreateLogger();

var panel = new GameObject();
var state = panel.AddComponent<KeyValueObject>();
state.RegisteredId = "ctc-panel";
panel.AddComponent<CTCPanelController>();
new GameObject().AddComponent<SignalStorage>();

var folder = args.Length > 0 ? args[0] : Directory.GetCurrentDirectory();
var definition = ModDefinition.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Definition.json"));
var plugin = new SerialTrafficControlPlugin(new ModdingContext(folder), definition);
UIPanelBuilder? tab = null;

void PrintTab()
{
    var controls = tab!.Controls;
    for (var i = 0; i < controls.Count; i++)
    {
        Console.WriteLine($"{i}: {controls[i]}");
    }
}

string? line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    var words = line.Split([' '], StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case var command when command.StartsWith("/"):
                Console.WriteLine(GameConsole.Execute(line));
                break;
            case "load":
                Messenger.Default.Send(new PropertiesDidRestore());
                break;
            case "unload":
                Messenger.Default.Send(new MapWillUnloadEvent());
                break;
            case "set":
                state[words[1]] = Value.Int(int.Parse(words[2]));
                break;
            case "label":
                state["marker-" + words[1]] = Value.Dictionary(new Dictionary<string, Value>
                {
                    { "x", Value.Float(float.Parse(words[2], CultureInfo.InvariantCulture)) },
                    { "y", Value.Float(float.Parse(words[3], CultureInfo.InvariantCulture)) },
                    { "text", Value.String(string.Join(" ", words.Skip(4))) },
                });
                break;
            case "remove":
                state[words[1]] = Value.Null;
                break;
            case "show":
                foreach (var key in state.Keys.OrderBy(k => k))
                {
                    Console.WriteLine($"{key} = {state[key]}");
                }
                break;
            case "tab":
                tab = new UIPanelBuilder(plugin.ModTabDidOpen);
                tab.Rebuild();
                PrintTab();
                break;
            case "pick":
                tab!.Controls[int.Parse(words[1])].Pick(int.Parse(words[2]));
                PrintTab();
                break;
            case "type":
                var text = line.Substring(line.IndexOf(words[1]) + words[1].Length).Trim();
                if (!tab!.Controls[int.Parse(words[1])].Type(text))
                {
                    Console.WriteLine($"'{text}' is not taken by this field.");
                }
                PrintTab();
                break;
            case "click":
                tab!.Controls[int.Parse(words[1])].Click();
                PrintTab();
                break;
            case "close":
                plugin.ModTabDidClose();
                tab = null;
                break;
            default:
                Console.WriteLine("Commands: /..., load, unload, set KEY N, label ID X Y TEXT, remove KEY, show, tab, pick N I, type N TEXT, click N, close, quit");
                break;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine(ex);
    }
}
