// Stand-in for the game's state messages and events: a property change is written into the
// KeyValueObject registered under its object id, as the game applies a change on a host.
using System.Linq;
using KeyValue.Runtime;

namespace Game.Messages
{
    public abstract class PropertyValue
    {
        internal abstract Value Value { get; }
    }

    public class IntPropertyValue(int value) : PropertyValue
    {
        internal override Value Value => Value.Int(value);
    }

    public class BoolPropertyValue(bool value) : PropertyValue
    {
        internal override Value Value => Value.Bool(value);
    }

    public class PropertyChange(string objectId, string key, PropertyValue value)
    {
        public string ObjectId { get; } = objectId;
        public string Key { get; } = key;
        public PropertyValue Value { get; } = value;
    }
}

namespace Game.State
{
    using Game.Messages;

    public static class StateManager
    {
        public static void ApplyLocal(PropertyChange change)
        {
            foreach (var keyValueObject in UnityEngine.Object.FindObjectsByType<KeyValueObject>().Where(o => o.RegisteredId == change.ObjectId))
            {
                keyValueObject[change.Key] = change.Value.Value;
            }
        }
    }
}

namespace Game.Events
{
    public struct PropertiesDidRestore
    {
    }

    public struct MapWillUnloadEvent
    {
    }
}
