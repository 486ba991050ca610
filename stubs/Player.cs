// Stand-in for the host's player (the engine's game loop and screen, which cannot be had here): it
// runs the scene's frames at 60 a second, takes the user's clicks and keys as typed commands and
// prints what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using PrimeTween;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Player
    {
        /// <summary>
        /// Each frame advances game time by a fixed 1/60 second, unlike Unity's player, whose frame
        /// time varies with real time.
        /// </summary>
        const float FrameTime = 1f / 60f;
        const float SecondsAfterCommand = 2f;

        /// <summary>Plays the game's first seconds, prints the screen, then runs one command a line
        /// until quit, the end of input or Application.Quit; the preferences are saved at the end.</summary>
        public static void Run(TextReader input)
        {
            Wait(SecondsAfterCommand);
            Console.Write(Screen());
            string line;
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null)
                if (!Execute(line)) break;
            PlayerPrefs.Save();
        }

        /// <summary>Carries out one command, lets two seconds of game time run and prints the
        /// screen. False once the program has ended.</summary>
        public static bool Execute(string command)
        {
            var parts = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return true;
            string verb = parts[0], argument = parts.Length > 1 ? parts[1].Trim() : "";
            float extra = 0f;
            switch (verb)
            {
                case "quit":
                    return false;
                case "click":
                    var button = FindButton(argument);
                    if (button == null) return Refuse($"no button '{argument}' on screen");
                    button.onClick.Invoke();
                    break;
                case "key":
                    var keys = KeysOf(argument);
                    if (keys == null) return Refuse($"unknown key '{argument}'");
                    Press(keys);
                    break;
                case "type":
                    var presses = new List<KeyControl[]>();
                    foreach (char c in argument)
                    {
                        var typed = KeysOf(KeyNameOf(c));
                        if (typed == null) return Refuse($"cannot type '{c}'");
                        presses.Add(typed);
                    }
                    presses.ForEach(Press);
                    break;
                case "slide":
                    var words = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var slider = words.Length == 2 ? FindActive<Slider>(words[0]) : null;
                    if (slider == null || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                        return Refuse($"no slider for '{argument}'");
                    slider.value = value;
                    break;
                case "wait":
                    if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out extra) || extra < 0f)
                        return Refuse($"cannot wait '{argument}'");
                    break;
                default:
                    return Refuse($"unknown command '{verb}'");
            }
            Wait(extra + SecondsAfterCommand);
            if (Engine.QuitRequested) return false;
            Console.Write(Screen());
            return true;
        }

        static bool Refuse(string message)
        {
            Console.WriteLine(message);
            return true;
        }

        /// <summary>One frame: pending Starts, Updates, tweens, layout rebuilds, then the keys of
        /// this frame are released.</summary>
        public static void Frame()
        {
            foreach (var b in Engine.Behaviours.ToArray())
                if (b.on && !b.started) { b.started = true; Engine.Send(b, "Start"); }
            foreach (var b in Engine.Behaviours.ToArray())
                if (b.on && b.started) Engine.Send(b, "Update");
            Tween.AdvanceAll(FrameTime);
            LayoutRebuilder.RebuildMarked();
            // Every key is released after one frame, so a press is seen for exactly one frame.
            // This is unlike a real keyboard, where a key stays down until the user lets go.
            Keyboard.current.ReleaseAll();
        }

        public static void Wait(float seconds)
        {
            // Game time passes only here, in whole frames; two seconds round to 120 frames.
            // Nothing runs between commands, unlike Unity, where frames keep coming in real time.
            for (int i = 0; i < Math.Round(seconds / FrameTime) && !Engine.QuitRequested; i++) Frame();
        }

        /// <summary>Destroys the scene and clears the engine's state: the keyboard, tweens, marked
        /// layouts, the listener volume, and preferences read again from their file.</summary>
        public static void Reset()
        {
            foreach (var root in Engine.Roots.ToArray()) Object.Destroy(root);
            Engine.Behaviours.Clear();
            Engine.QuitRequested = false;
            Tween.Running.Clear();
            LayoutRebuilder.Clear();
            Keyboard.current.ReleaseAll();
            AudioListener.volume = 1f;
            PlayerPrefs.Load();
        }

        static void Press(KeyControl[] keys)
        {
            foreach (var key in keys) key.Press();
            Frame();
        }

        /// <summary>A key name such as digit7, with an optional shift+ in front.</summary>
        static KeyControl[] KeysOf(string name)
        {
            if (name == null) return null;
            bool shift = name.StartsWith("shift+", StringComparison.OrdinalIgnoreCase);
            if (shift) name = name.Substring("shift+".Length);
            var property = typeof(Keyboard).GetProperty(name + "Key", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null) return null;
            var key = (KeyControl)property.GetValue(Keyboard.current);
            return shift ? new[] { Keyboard.current.leftShiftKey, key } : new[] { key };
        }

        static string KeyNameOf(char c)
        {
            if (c >= '0' && c <= '9') return "digit" + c;
            switch (c)
            {
                case '+': return "numpadPlus";
                case '-': return "minus";
                case '*': return "numpadMultiply";
                case '/': return "slash";
                case '=': return "equals";
                case '.': return "period";
                case '(': return "shift+digit9";
                case ')': return "shift+digit0";
                case '%': return "shift+digit5";
                default: return null;
            }
        }

        static Button FindButton(string label)
        {
            foreach (var go in Engine.All())
                if (go.activeInHierarchy && go.GetComponent<Button>() is Button b && (Label(b) == label || go.name == label))
                    return b;
            return null;
        }

        static T FindActive<T>(string name) where T : Component
        {
            var go = GameObject.Find(name);
            return go != null ? go.GetComponent<T>() : null;
        }

        static string Label(Button button)
        {
            var text = button.GetComponentInChildren<TMP_Text>();
            return text != null && !string.IsNullOrWhiteSpace(text.text) ? text.text.Trim() : button.name;
        }

        /// <summary>The active objects in hierarchy order, indented by depth.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var root in Engine.Roots.ToArray()) Print(root.transform, 0, sb);
            return sb.ToString();
        }

        static void Print(Transform t, int depth, StringBuilder sb)
        {
            var go = t.gameObject;
            if (!go.activeSelf) return;
            sb.Append(' ', depth * 2);
            var button = go.GetComponent<Button>();
            if (button != null) sb.Append('[').Append(Label(button)).Append(']');
            else if (go.GetComponent<TMP_Text>() is TMP_Text text) sb.Append($"{go.name}: \"{text.text}\" {Hex(text.color)}");
            else if (go.GetComponent<Slider>() is Slider slider) sb.Append(go.name).Append(": ").Append(slider.value.ToString("0.00", CultureInfo.InvariantCulture));
            else sb.Append(go.name);
            if (t.parent != null && t.parent.GetComponent<LayoutGroup>() != null && t is RectTransform rect)
                sb.Append($" at {rect.anchoredPosition} size {Number(rect.sizeDelta.x)}x{Number(rect.sizeDelta.y)}");
            sb.AppendLine();
            if (button == null)
                foreach (var child in t.children) Print(child, depth + 1, sb);
        }

        static string Number(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

        static string Hex(Color c) => $"#{Channel(c.r):X2}{Channel(c.g):X2}{Channel(c.b):X2}";

        static int Channel(float f) => (int)Math.Round(Mathf.Clamp01(f) * 255f);
    }
}
