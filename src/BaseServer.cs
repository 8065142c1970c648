/*
 * Connects the game's CTC panel key-value state to an external peer that speaks a line-based text
 * protocol. Subclasses implement SendCommand and SendRawCommand and pass each received line to
 * ProcessLine. Outbound, observers push lamp and knob changes, and marker entries whose keys start
 * with "marker-" become label commands once the peer has announced a protocol version. Inbound, a
 * state request records that version and sends the full state, limited to once per second. Label
 * commands overwrite marker entries, and other commands turn into local knob or button property
 * changes.
 */
using KeyValue.Runtime;
using Serilog;
using System.Collections.Generic;
using System;
using System.Linq;
using Track.Signals;
using System.IO;
using Game.Messages;
using System.Text;
using Game.State;
using System.Threading;

namespace SerialTrafficControl
{
    abstract class BaseServer : IDisposable
    {
        /// <summary>
        /// Cancelled first in Dispose; subclasses watch it through CancellationToken to stop their
        /// own work.
        /// </summary>
        private readonly CancellationTokenSource cts = new();
        protected CancellationToken CancellationToken => cts.Token;
        protected ILogger Logger { get; }
        protected KeyValueObject KeyValueObject { get; }
        private List<IDisposable> disposables = [];
        /// <summary>
        /// Maps each marker suffix (the text after "marker-") to the numeric id sent to the peer
        /// and its value observer; ids count up from 1 and are not reused.
        /// </summary>
        private Dictionary<string, (int, IDisposable)> markers = [];
        /// <summary>
        /// One stream shared by SendLabelCommand and ProcessLabelCommand, each clearing it first;
        /// the writer and reader are opened with leaveOpen so only Dispose closes it.
        /// </summary>
        private MemoryStream buffer = new();
        private BinaryWriter bufferWriter;
        private BinaryReader bufferReader;
        /// <summary>
        /// Stays null until the peer sends a state request; a null id fails every "&gt;= n" test,
        /// so no label or protocol-2 output is sent.
        /// </summary>
        protected int? ProtocolId { get; set; } = null;

        /// <summary>
        /// Realtime in seconds before which further state requests are discarded.
        /// </summary>
        private float fullStateCooldown;
        private int lastMarkerId = 0;
        private const string markerKeyPrefix = "marker-";

        abstract protected void SendCommand(char commandType, string target, int parameter);
        abstract protected void SendRawCommand(char commandType, string parameter);

        protected BaseServer()
        {
            Logger = Log.ForContext(GetType());
            KeyValueObject = CTCPanelController.Shared.GetComponentInParent<KeyValueObject>();
            bufferWriter = new(buffer, Encoding.UTF8, true);
            bufferReader = new(buffer, Encoding.UTF8, true);

            // GetLampKey has no case for the codify type, so those entries are skipped; only the
            // others get observers.
            foreach (var pair in Constants.GameToInterface.Where(t => t.Value.Item2 != Constants.CodifyCommand))
            {
                // Indicating interactions
                var key = GetLampKey(pair.Value.Item2, pair.Key);
                disposables.Add(KeyValueObject.Observe(key, val =>
                {
                    SendCommand(pair.Value.Item2, pair.Value.Item1, val.IntValueOrDefault());
                }));

                // Signal entries also watch the block-occupancy key of the same target and report
                // it under the block indicator type.
                if (pair.Value.Item2 == Constants.SignalIndicator)
                {
                    key = GetLampKey(Constants.BlockIndicator, pair.Key);
                    disposables.Add(KeyValueObject.Observe(key, val =>
                    {
                        SendCommand(Constants.BlockIndicator, pair.Value.Item1, val.IntValueOrDefault());
                    }));
                }
            }

            disposables.Add(KeyValueObject.ObserveKeyChanges(OnKeyChanged));
            // Registers markers already present; ProtocolId is still null here, so no labels go
            // out yet.
            PseudoUpdate();
        }

        /// <summary>
        /// Simulates all game state values as though they've been changed, so the
        /// producer of these commands will get updated values.
        /// </summary>
        private void PseudoUpdate()
        {
            foreach (var key in KeyValueObject.Keys)
            {
                // Non-marker keys are ignored by OnKeyChanged, so this only registers markers and,
                // from protocol 1 on, resends every label.
                OnKeyChanged(key, KeyChange.Add);
            }
        }

        private void AddOrUpdateMarker(string id)
        {
            // Labels, like their removals, are sent when the peer announced protocol 1 or higher.
            if (ProtocolId is not >= 1)
            {
                return;
            }
            var label = KeyValueObject[markerKeyPrefix + id].DictionaryValue;
            // Expects the marker value to be a dictionary holding "x", "y" and "text".
            SendLabelCommand(markers[id].Item1, label["x"].FloatValue, label["y"].FloatValue, label["text"].StringValue);
        }

        private void SendLabelCommand(int markerId, float x, float y, string text)
        {
            buffer.Seek(0, SeekOrigin.Begin);
            buffer.SetLength(0);
            bufferWriter.Write(markerId);
            bufferWriter.Write(x);
            bufferWriter.Write(y);
            bufferWriter.Write(text);
            bufferWriter.Flush();
            // The payload is an Int32 id, two Single coordinates and a length-prefixed UTF-8
            // string; marker 1 with text "A" is 4+4+4+1+1 = 14 bytes, which is 20 Base64
            // characters.
            SendRawCommand(Constants.LabelCommand, Convert.ToBase64String(buffer.ToArray()));
        }

        private void OnKeyChanged(string key, KeyChange change)
        {
            if (!key.StartsWith(markerKeyPrefix))
            {
                return;
            }
            var id = key.Substring(markerKeyPrefix.Length);
            if (change is KeyChange.Add)
            {
                // A repeated Add leaves the existing id and observer alone, but the label is still
                // resent just below.
                if (!markers.ContainsKey(id))
                {
                    markers.Add(id, (++lastMarkerId, KeyValueObject.Observe(key, value =>
                    {
                        AddOrUpdateMarker(id);
                    }, false)));
                }
                AddOrUpdateMarker(id);
            }
            else if (change is KeyChange.Remove && markers.TryGetValue(id, out var marker))
            {
                // Removal drops the observer, and NaN coordinates with empty text tell the peer to
                // delete that id.
                marker.Item2.Dispose();
                markers.Remove(id);
                if (ProtocolId >= 1)
                {
                    SendLabelCommand(marker.Item1, float.NaN, float.NaN, string.Empty);
                }
            }
        }

        protected void ProcessLine(string line)
        {
            Logger.Verbose("Received serial command {line}", line);
            if (line.Length == 0)
            {
                Logger.Warning("Received empty line from serial connection");
                return;
            }
            if (line[0] == Constants.GetStateCommand)
            {
                // The rest of the line is the protocol id in hex, so "1A" gives 26; the id is
                // stored even when the request is then discarded.
                ProtocolId = Convert.ToInt32(line.Substring(1), 16);
                if (fullStateCooldown <= UnityEngine.Time.realtimeSinceStartup)
                {
                    SendCurrentState();
                }
                else
                {
                    Logger.Debug("Discard request for state; we've recently sent the state.");
                }
            }
            else
            {
                ParseCommand(line);
            }
        }

        private void ParseCommand(string line)
        {
            // Every non-state command is dropped while no SignalStorage exists in the scene.
            if (UnityEngine.Object.FindAnyObjectByType<SignalStorage>() == null)
            {
                Logger.Warning("Could not find signal storage");
                return;
            }

            // Parse command string
            var cmd = line[0];

            if (cmd == Constants.LabelCommand)
            {
                ProcessLabelCommand(line);
                return;
            }

            // Fixed layout: character 0 is the command, characters 1-2 the target id, character 3
            // a single digit; anything after it is ignored.
            var target = line.Substring(1, 2);
            // A match needs the target, the command type and the entry's inbound flag (third tuple
            // element); otherwise key is null.
            var key = Constants.GameToInterface.Where(p => p.Value.Item1 == target && p.Value.Item2 == cmd && p.Value.Item3).Select(s => s.Key).FirstOrDefault();

            if (key == null)
            {
                Logger.Warning("Received invalid target id {targetId}. Unknown.", target);
                return;
            }

            if (!int.TryParse(line.Substring(3, 1), out var parameter))
            {
                Logger.Warning("Received non-int value for {line}", line);
                return;
            }

            switch (cmd)
            {
                case Constants.CodifyCommand:
                    // Only the digit 1 presses the button; other values do nothing.
                    if (parameter == 1)
                    {
                        StateManager.ApplyLocal(new PropertyChange(KeyValueObject.RegisteredId, CTCKeys.Button(key), new BoolPropertyValue(true)));
                    }
                    break;
                case Constants.PointKnob:
                case Constants.SignalKnob:
                    // Sets the knob to the digit read above, so 0 to 9.
                    StateManager.ApplyLocal(new PropertyChange(KeyValueObject.RegisteredId, CTCKeys.Knob(key), new IntPropertyValue(parameter)));
                    break;
                default:
                    break;
            }
        }

        private void ProcessLabelCommand(string line)
        {
            buffer.Seek(0, SeekOrigin.Begin);
            buffer.SetLength(0);
            // The command character is stripped, and the rest is decoded with the layout
            // SendLabelCommand writes.
            var data = Convert.FromBase64String(line.Substring(1));
            buffer.Write(data, 0, data.Length);
            buffer.Seek(0, SeekOrigin.Begin);
            var markerId = bufferReader.ReadInt32();
            // A linear search by numeric id, since markers is keyed by suffix.
            var marker = markers.FirstOrDefault(p => p.Value.Item1 == markerId);
            // An unknown id, 0 included, finds only the default pair, whose key is null.
            if (marker.Key == null)
            {
                return;
            }
            float x = bufferReader.ReadSingle(), y = bufferReader.ReadSingle();
            string text = bufferReader.ReadString();
            var value = new Dictionary<string, KeyValue.Runtime.Value>
            {
                { "x", KeyValue.Runtime.Value.Float(x) },
                { "y", KeyValue.Runtime.Value.Float(y) },
                { "text", KeyValue.Runtime.Value.String(text) },
            };
            // Writing the key fires the marker observer, which echoes the label back to the peer
            // when protocol is 1 or later.
            KeyValueObject[markerKeyPrefix + marker.Key] = KeyValue.Runtime.Value.Dictionary(value);
        }

        static private string GetLampKey(char commandType, string targetId) => commandType switch
        {
            Constants.SignalKnob => CTCKeys.Knob(targetId),
            Constants.PointKnob => CTCKeys.Knob(targetId),
            Constants.BlockIndicator => CTCKeys.BlockOccupancy(targetId),
            Constants.SignalIndicator => CTCKeys.InterlockingDirection(targetId),
            Constants.PointIndicator => CTCKeys.SwitchPosition(targetId),
            _ => throw new ArgumentException($"Unknown command type '{commandType}'"),
        };

        private void SendCurrentState()
        {
            // Set before sending, so requests in the next second are discarded.
            fullStateCooldown = UnityEngine.Time.realtimeSinceStartup + 1f;
            foreach (var pair in Constants.GameToInterface.Where(c => c.Value.Item2 != Constants.CodifyCommand))
            {
                char commandType = pair.Value.Item2;
                var lampName = GetLampKey(commandType, pair.Key);
                SendCommand(commandType, pair.Value.Item1, KeyValueObject.Get(lampName).IntValue);

                if (commandType == Constants.SignalIndicator)
                {
                    lampName = GetLampKey(Constants.BlockIndicator, pair.Key);
                    SendCommand(Constants.BlockIndicator, pair.Value.Item1, KeyValueObject.Get(lampName).IntValue);
                }
            }
            // From protocol 1 on, every marker label follows the lamp values.
            if (ProtocolId >= 1)
            {
                PseudoUpdate();
            }
            if (ProtocolId >= 2)
            {
                // From protocol 2 on, the dump ends with a state command carrying target "00" and
                // parameter 2.
                SendCommand(Constants.GetStateCommand, "00", 2);

            }
        }

        #region IDisposable Support

        public void Dispose()
        {
            cts.Cancel();
            foreach (var disposable in disposables)
            {
                disposable.Dispose();
            }
            foreach (var marker in markers)
            {
                marker.Value.Item2.Dispose();
            }
            bufferWriter.Dispose();
            bufferReader.Dispose();
            buffer.Dispose();
            // Runs after the observers, the buffer, the writer and the reader have been released.
            OnDisposed();
        }

        protected virtual void OnDisposed()
        {
        }

        #endregion
    }
}
