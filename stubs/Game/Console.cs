// Stand-in for the game console: commands are registered by the name in their attribute, and a
// typed line is split into components ("..." or '...' keep spaces) and run by the command that
// components[0] names.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UI.Console
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ConsoleCommandAttribute(string name, string description) : Attribute
    {
        public string Name { get; } = name;
        public string Description { get; } = description;
    }

    public interface IConsoleCommand
    {
        string Execute(string[] components);
    }

    public static class GameConsole
    {
        private static readonly Dictionary<string, IConsoleCommand> commands = [];

        public static void Register(IConsoleCommand command)
        {
            lock (commands)
            {
                commands[command.GetType().GetCustomAttribute<ConsoleCommandAttribute>().Name] = command;
            }
        }

        public static string Execute(string line)
        {
            var components = new List<string>();
            foreach (Match match in Regex.Matches(line, "\"([^\"]*)\"|'([^']*)'|(\\S+)"))
            {
                components.Add(match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Success ? match.Groups[2].Value : match.Value);
            }
            IConsoleCommand? command;
            lock (commands)
            {
                if (components.Count == 0 || !commands.TryGetValue(components[0], out command))
                {
                    return "Unknown command.";
                }
            }
            return command.Execute(components.ToArray());
        }
    }
}
