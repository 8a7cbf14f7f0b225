// The host's typed input: one command a line, run between frames (see README). Tests drive the game
// through the same commands, with the loop advanced in simulated time.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    public class Host
    {
        readonly Action<float> advance;
        public Action<string> Output = Console.WriteLine;

        /// <param name="advance">Runs the player loop for that many seconds (real time in the program, simulated in tests).</param>
        public Host(Action<float> advance) { this.advance = advance; }

        /// <summary>Registers every scene's builder and loads the boot scene.</summary>
        public void Boot()
        {
            PlayerLoop.Attach();
            Scenes.RegisterAll();
            SceneManager.Load("Home");
        }

        static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>Runs one command; false for quit.</summary>
        public bool Run(string line)
        {
            var parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0 || parts[0].StartsWith("#")) return true;
            switch (parts[0])
            {
                case "tap":
                    var target = GameObject.Find(parts[1]);
                    if (target == null || !EventSystem.Tap(target)) Output($"no active button or toggle named {parts[1]}");
                    advance(1f / 60f);
                    break;
                case "type":
                    var field = GameObject.Find(parts[1])?.GetComponent<InputField>();
                    if (field == null) { Output($"no active input field named {parts[1]}"); break; }
                    field.text = string.Join(" ", parts.Skip(2));
                    advance(1f / 60f);
                    break;
                case "drag":
                    Drag(new Vector3(F(parts[1]), F(parts[2]), 0f), new Vector3(F(parts[3]), F(parts[4]), 0f), F(parts[5]));
                    break;
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true);
                    Input.SetKey(key, true); advance(1f / 60f);
                    Input.SetKey(key, false); advance(1f / 60f);
                    break;
                case "wait": advance(F(parts[1])); break;
                case "scene": Output(SceneManager.GetActiveScene().name); break;
                case "prefs":
                    string k = parts[1];
                    Output(!PlayerPrefs.HasKey(k) ? $"{k} is not set" : $"{k} = " + (PlayerPrefs.GetString(k, null) ?? (PlayerPrefs.GetInt(k, int.MinValue) != int.MinValue ? PlayerPrefs.GetInt(k).ToString() : PlayerPrefs.GetFloat(k).ToString(CultureInfo.InvariantCulture))));
                    break;
                case "quit": return false;
                default: Output($"unknown command: {parts[0]}"); break;
            }
            return true;
        }

        /// <summary>A touch: down at one point, moved to the other over the time, released.</summary>
        void Drag(Vector3 from, Vector3 to, float seconds)
        {
            const float frame = 1f / 60f;
            Input.SetMousePosition(from);
            Input.SetMouseButton(0, true);
            advance(frame);
            for (float t = frame; t < seconds; t += frame)
            {
                Input.SetMousePosition(Vector3.Lerp(from, to, t / seconds));
                advance(frame);
            }
            Input.SetMousePosition(to);
            Input.SetMouseButton(0, false);
            advance(frame);
        }
    }
}
