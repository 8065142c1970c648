// Stand-in for the mod loader: the plugin base, the interfaces a mod sees, and the loader's own
// modding context, which keeps each mod's settings as <folder>/<id>.json and hands console
// commands to the console.
using System.IO;
using Newtonsoft.Json;
using UI.Builder;
using UI.Console;

namespace Railloader
{
    public abstract class SingletonPluginBase<T> where T : SingletonPluginBase<T>
    {
        public static T Shared { get; private set; } = null!;

        protected SingletonPluginBase()
        {
            Shared = (T)this;
        }
    }

    public interface IModDefinition
    {
        string Id { get; }
    }

    public interface IModdingContext
    {
        T? LoadSettingsData<T>(string id) where T : class;
        void SaveSettingsData<T>(string id, T data);
        void RegisterConsoleCommand(IConsoleCommand command);
    }

    public interface IModTabHandler
    {
        void ModTabDidOpen(UIPanelBuilder builder);
        void ModTabDidClose();
    }

    /// <summary>
    /// The manifest, Definition.json, as the loader reads it.
    /// </summary>
    public class ModDefinition : IModDefinition
    {
        public string Id { get; set; } = "";

        public static ModDefinition Load(string path) => JsonConvert.DeserializeObject<ModDefinition>(File.ReadAllText(path))!;
    }

    public class ModdingContext(string folder) : IModdingContext
    {
        private string SettingsPath(string id) => Path.Combine(folder, id + ".json");

        public T? LoadSettingsData<T>(string id) where T : class
        {
            var path = SettingsPath(id);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        public void SaveSettingsData<T>(string id, T data)
        {
            File.WriteAllText(SettingsPath(id), JsonConvert.SerializeObject(data, Formatting.Indented));
        }

        public void RegisterConsoleCommand(IConsoleCommand command) => GameConsole.Register(command);
    }
}
