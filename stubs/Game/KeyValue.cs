// Stand-in for the game's key-value state: a value type and the component that holds a game
// object's keys, with observers for each key and for keys that come and go.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace KeyValue.Runtime
{
    public enum KeyChange
    {
        Add,
        Remove
    }

    public readonly struct Value
    {
        private readonly object? value;

        private Value(object? value) => this.value = value;

        public static Value Null => default;
        public static Value Int(int value) => new(value);
        public static Value Float(float value) => new(value);
        public static Value String(string value) => new(value);
        public static Value Bool(bool value) => new(value);
        public static Value Dictionary(Dictionary<string, Value> value) => new(value);

        public bool IsNull => value == null;
        public int IntValue => value switch { int i => i, float f => (int)f, bool b => b ? 1 : 0, _ => 0 };
        public float FloatValue => value switch { float f => f, int i => i, _ => 0f };
        public string? StringValue => value as string;
        public Dictionary<string, Value>? DictionaryValue => value as Dictionary<string, Value>;

        public int IntValueOrDefault() => IntValue;

        public override string ToString() => value switch
        {
            null => "null",
            float f => f.ToString(CultureInfo.InvariantCulture),
            Dictionary<string, Value> d => "{" + string.Join(", ", d.Select(p => $"{p.Key}: {p.Value}")) + "}",
            _ => value.ToString(),
        };
    }

    public class KeyValueObject : Component
    {
        private readonly Dictionary<string, Value> values = [];
        private readonly List<(string Key, Action<Value> Action)> observers = [];
        private readonly List<Action<string, KeyChange>> keyChangeObservers = [];

        public string RegisteredId { get; set; } = "";

        public ICollection<string> Keys
        {
            get { lock (values) return values.Keys.ToList(); }
        }

        public Value Get(string key)
        {
            lock (values)
            {
                return values.TryGetValue(key, out var value) ? value : Value.Null;
            }
        }

        /// <summary>
        /// Setting a key calls its observers, then, if the key is new, the key-change observers
        /// with Add. Setting it to null removes it and calls the key-change observers with Remove.
        /// </summary>
        public Value this[string key]
        {
            get => Get(key);
            set
            {
                bool existed;
                List<Action<Value>> called;
                List<Action<string, KeyChange>> changed;
                lock (values)
                {
                    existed = values.ContainsKey(key);
                    if (value.IsNull)
                    {
                        values.Remove(key);
                    }
                    else
                    {
                        values[key] = value;
                    }
                    called = value.IsNull ? [] : observers.Where(o => o.Key == key).Select(o => o.Action).ToList();
                    changed = value.IsNull == existed ? keyChangeObservers.ToList() : [];
                }
                called.ForEach(action => action(value));
                changed.ForEach(action => action(key, value.IsNull ? KeyChange.Remove : KeyChange.Add));
            }
        }

        public IDisposable Observe(string key, Action<Value> action, bool callInitial = true)
        {
            var observer = (key, action);
            lock (values)
            {
                observers.Add(observer);
            }
            if (callInitial)
            {
                action(Get(key));
            }
            return new Unsubscriber(() => { lock (values) observers.Remove(observer); });
        }

        public IDisposable ObserveKeyChanges(Action<string, KeyChange> action)
        {
            lock (values)
            {
                keyChangeObservers.Add(action);
            }
            return new Unsubscriber(() => { lock (values) keyChangeObservers.Remove(action); });
        }

        private class Unsubscriber(Action dispose) : IDisposable
        {
            public void Dispose() => dispose();
        }
    }
}
