using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Game.Interactables;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Does Unity's part: sets the data folder, builds the scene, runs the contexts and drives the
    /// player loop in real time; the commands of the README feed input and read the screen.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        private const double FrameSeconds = 1.0 / 60.0;
        private const int InteractableLayer = 11;
        private const float InteractDistance = 10f;

        private readonly TextWriter _output;
        private readonly bool _realTime;
        private readonly Stopwatch _clock = Stopwatch.StartNew();
        private double _nextFrameAt;
        private Scene _scene;

        /// <summary>
        /// With <paramref name="realTime"/> off (the tests), every frame is 1/60 s of game time and
        /// frames run without waiting.
        /// </summary>
        public GameHost(string dataPath, TextWriter output, bool realTime = true)
        {
            _output = output;
            _realTime = realTime;
            Directory.CreateDirectory(dataPath);
            EngineLoop.Reset();
            ReloadDomain();
            Time.captureDeltaTime = realTime ? 0f : (float)FrameSeconds;
            Application.persistentDataPath = dataPath;
            Application.AssetsRoot = Path.Combine(AppContext.BaseDirectory, "Assets");
        }

        public Scene Scene => _scene;

        public bool Quit => Application.IsQuitRequested;

        public void Start()
        {
            _scene = new Scene();
            _scene.Build();
            Frames(1);
        }

        public void Frames(int count)
        {
            for (var i = 0; i < count && !Quit; i++)
            {
                var wait = _nextFrameAt - _clock.Elapsed.TotalSeconds;
                if (_realTime && wait > 0)
                {
                    System.Threading.Thread.Sleep(TimeSpan.FromSeconds(wait));
                }

                _nextFrameAt = Math.Max(_nextFrameAt, _clock.Elapsed.TotalSeconds - FrameSeconds) + FrameSeconds;
                EngineLoop.RunFrame();
            }
        }

        /// <summary>
        /// Runs one command line; see the README for the commands.
        /// </summary>
        public void Execute(string line)
        {
            var words = Split(line);
            if (words.Count == 0)
            {
                Frames(1);
                return;
            }

            if (int.TryParse(words[0], out var frames))
            {
                Frames(frames);
                return;
            }

            switch (words[0])
            {
                case "press":
                    Hold(1, Key(words[1]));
                    break;
                case "hold":
                    // Several keys go down together: `hold LeftShift W 120` sprints forward.
                    var counted = words.Count > 2 && int.TryParse(words[^1], out _);
                    Hold(counted ? int.Parse(words[^1]) : 1, words.Skip(1).Take(words.Count - (counted ? 2 : 1)).Select(Key).ToArray());
                    break;
                case "axis":
                    Input.SetAxis(words[1], float.Parse(words[2], System.Globalization.CultureInfo.InvariantCulture));
                    Frames(words.Count > 3 ? int.Parse(words[3]) : 1);
                    Input.SetAxis(words[1], 0f);
                    Frames(1);
                    break;
                case "click":
                    Hold(1, KeyCode.Mouse0 + (words.Count > 1 ? int.Parse(words[1]) : 0));
                    break;
                case "scroll":
                    Input.SetScroll(new Vector2(0f, float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)));
                    Frames(1);
                    Input.SetScroll(Vector2.zero);
                    Frames(1);
                    break;
                case "ui":
                    _output.Write(Ui());
                    break;
                case "tap":
                    Tap(words[1]);
                    break;
                case "drag":
                    Drag(words[1], words[2]);
                    break;
                case "where":
                    _output.WriteLine(Where());
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    _output.WriteLine($"unknown command: {words[0]}");
                    break;
            }
        }

        /// <summary>
        /// The shown documents, each visible element's name and text, indented.
        /// </summary>
        public string Ui()
        {
            var text = new StringBuilder();
            foreach (var document in Documents())
            {
                text.AppendLine($"[{document.gameObject.name}]");
                Print(document.rootVisualElement, 1, text);
            }

            return text.ToString();
        }

        /// <summary>
        /// The player's position and rotation, and the interactable under the crosshair.
        /// </summary>
        public string Where()
        {
            var player = GameObject.FindWithTag("Player").transform;
            var camera = Camera.main;
            var target = "nothing";
            if (Physics.Raycast(camera.ViewportPointToRay(Vector3.one * 0.5f), out var hit, InteractDistance, 1 << InteractableLayer, QueryTriggerInteraction.Collide))
            {
                var interactable = hit.collider.GetComponentInParent<IInteractable>();
                target = interactable != null ? $"{hit.collider.gameObject.name} ({interactable.Name})" : hit.collider.gameObject.name;
            }

            // Then each resident outside, a line each.
            var residents = Object.FindObjectsByType<Game.Characters.Resident.NpcView>(FindObjectsSortMode.None)
                .OrderBy(view => view.name)
                .Select(view => $"{Environment.NewLine}{view.name} at {Format(view.transform.position)}");
            return $"position {Format(player.position)} rotation {Format(player.eulerAngles)} pitch {camera.transform.localEulerAngles.x:0.#} looking at {target}" + string.Concat(residents);
        }

        public void Tap(string name)
        {
            var element = Find(name);
            if (element == null)
            {
                _output.WriteLine($"no visible element {name}");
                return;
            }

            element.SimulateClick();
            Frames(1);
        }

        public void Drag(string from, string to)
        {
            var source = Find(from);
            var target = Find(to);
            if (source == null || target == null)
            {
                _output.WriteLine($"no visible element {(source == null ? from : to)}");
                return;
            }

            source.SendPointerDown(source.worldBound.center);
            Frames(1);
            target.SendPointerMove(target.worldBound.center);
            target.SendPointerUp(target.worldBound.center);
            Frames(1);
        }

        /// <summary>
        /// The visible element named <paramref name="name"/>, or the i-th of them as "name#i".
        /// </summary>
        public VisualElement Find(string name)
        {
            var index = 0;
            var hash = name.IndexOf('#');
            if (hash > 0)
            {
                index = int.Parse(name[(hash + 1)..]);
                name = name[..hash];
            }

            return Documents()
                .SelectMany(document => document.rootVisualElement.Query<VisualElement>(name).ToList())
                .Where(IsShown)
                .Skip(index)
                .FirstOrDefault();
        }

        public void Dispose()
        {
            _scene?.Dispose();
            EngineLoop.Reset();
        }

        /// <summary>
        /// Unity reloads the scripts' static state when play starts; a second start in the same
        /// process (the tests) gets the same: static collections cleared, other statics reset.
        /// </summary>
        private static void ReloadDomain()
        {
            foreach (var type in typeof(Game.GameManager).Assembly.GetTypes())
            {
                if (type.ContainsGenericParameters)
                {
                    continue;
                }

                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsLiteral)
                    {
                        continue;
                    }

                    if (!field.IsInitOnly)
                    {
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                    }
                    else if (field.GetValue(null) is not Array && field.GetValue(null) is IEnumerable collection)
                    {
                        collection.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(collection, null);
                    }
                }
            }
        }

        private void Hold(int frames, params KeyCode[] keys)
        {
            foreach (var key in keys)
            {
                Input.SetKey(key, true);
            }

            Frames(Math.Max(1, frames));
            foreach (var key in keys)
            {
                Input.SetKey(key, false);
            }

            Frames(1);
        }

        private static KeyCode Key(string name) => Enum.Parse<KeyCode>(name, true);

        private static IEnumerable<UIDocument> Documents() =>
            Object.FindObjectsByType<UIDocument>(FindObjectsSortMode.None)
                .Where(document => document.isActiveAndEnabled && document.rootVisualElement != null && IsShown(document.rootVisualElement))
                .OrderBy(document => document.gameObject.name);

        private static bool IsShown(VisualElement element)
        {
            for (var e = element; e != null; e = e.parent)
            {
                if (e.resolvedStyle.display == DisplayStyle.None || e.resolvedStyle.visibility == Visibility.Hidden)
                {
                    return false;
                }
            }

            return true;
        }

        private static void Print(VisualElement element, int depth, StringBuilder text)
        {
            foreach (var child in element.Children())
            {
                if (child.resolvedStyle.display == DisplayStyle.None || child.resolvedStyle.visibility == Visibility.Hidden)
                {
                    continue;
                }

                var label = child is TextElement textElement && !string.IsNullOrEmpty(textElement.text) ? $" \"{textElement.text}\"" : "";
                var value = child switch
                {
                    ProgressBar bar => $" {bar.value:0.##}/{bar.highValue:0.##}",
                    Toggle toggle => toggle.value ? " [x]" : " [ ]",
                    _ => ""
                };
                var shown = !string.IsNullOrEmpty(child.name) || label.Length > 0;
                if (shown)
                {
                    text.Append(' ', depth * 2).Append(string.IsNullOrEmpty(child.name) ? "-" : child.name).Append(label).Append(value).AppendLine();
                }

                Print(child, shown ? depth + 1 : depth, text);
            }
        }

        private static List<string> Split(string line)
        {
            var words = new List<string>();
            var current = new StringBuilder();
            var quoted = false;
            foreach (var c in line.Trim())
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ' ' && !quoted)
                {
                    if (current.Length > 0)
                    {
                        words.Add(current.ToString());
                        current.Clear();
                    }
                }
                else
                {
                    current.Append(c);
                }
            }

            if (current.Length > 0)
            {
                words.Add(current.ToString());
            }

            return words;
        }

        private static string Format(Vector3 v) => $"({v.x:0.##}, {v.y:0.##}, {v.z:0.##})";
    }
}
