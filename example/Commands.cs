// The host's input: typed commands turned into the clicks, keys and reads a person would make.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EnhancedUI.EnhancedScroller;
using LibVLCSharp;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PurpleExample
{
    /// <summary>
    /// Each handler finds scene objects by reflection and acts on them through the UI events a
    /// user's input would raise, or through the host's input calls.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// Type names are looked up in the game's assembly by full name, then in the engine's
        /// assembly by simple name (see Components).
        /// </summary>
        static readonly Assembly Game = typeof(ScreenManager).Assembly;
        static readonly Assembly Host = typeof(GameObject).Assembly;

        // Runs one command; returns what it prints.
        public static string Execute(string line)
        {
            Console.WriteLine("> " + line);
            // Only the first space splits, so "press EpisodeBtn 2" gives the command "press" and
            // the rest "EpisodeBtn 2"; an empty line gives an empty command word, which throws as
            // unknown.
            string[] words = line.Trim().Split(' ', 2);
            string rest = words.Length > 1 ? words[1].Trim() : "";
            // "click" casts the value found at the path to Button, so a path to anything else
            // throws InvalidCastException.
            string output = words[0] switch
            {
                "call" => Call(rest),
                "click" => Click((Button)Value(rest)),
                "list" => List(rest),
                "press" => Press(rest),
                "type" => Type(rest),
                "pick" => Pick(rest),
                "key" => Key(rest),
                "mouse" => Mouse(),
                "wheel" => Wheel(rest),
                "pause" => Pause(rest),
                "show" => Describe(Value(rest)),
                _ => throw new ArgumentException("unknown command: " + words[0]),
            };
            // Handlers that return null or empty print nothing more than the echoed command.
            if (!string.IsNullOrEmpty(output)) Console.WriteLine(output);
            return output;
        }

        /// <summary>
        /// For "call PlaylistManager.CreatePlaylistObj true", Member gives the PlaylistManager
        /// component and "CreatePlaylistObj", and the arguments are [true].
        /// </summary>
        static string Call(string rest)
        {
            string[] parts = rest.Split(' ', 2);
            (Component target, string method) = Member(parts[0]);
            // Arguments are split on spaces, so a text argument cannot contain one.
            object[] args = parts.Length > 1 ? parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(Arg).ToArray() : new object[0];
            // The first public instance method with that name is taken if every parameter beyond
            // the given arguments is optional; argument types are not compared, and no match
            // throws from First.
            MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .First(x => x.Name == method && x.GetParameters().Length >= args.Length && x.GetParameters().Skip(args.Length).All(p => p.IsOptional));
            // Trailing parameters that were not given take their declared defaults.
            object[] full = m.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            // Any return value is dropped.
            m.Invoke(target, full);
            return null;
        }

        /// <summary>
        /// The tests run in order: "true" becomes a bool, "5" an int rather than a float, "1.5" a
        /// float read with '.' as the decimal point, and anything else stays a string.
        /// </summary>
        static object Arg(string text)
        {
            if (text.StartsWith("@")) return Value(text.Substring(1));
            if (bool.TryParse(text, out bool b)) return b;
            if (int.TryParse(text, out int i)) return i;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
            return text;
        }

        /// <summary>
        /// An int 3 passed to a float parameter becomes 3f. A string that ChangeType cannot convert
        /// to the parameter's type throws.
        /// </summary>
        static object Convert(object value, System.Type type) =>
            value == null || type.IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

        static string Click(Button button)
        {
            // Listeners run directly, whatever the button's interactable or active state.
            button.onClick.Invoke();
            return null;
        }

        // The active instantiated components of a type, in the order the user sees them.
        public static List<Component> Clones(string typeName) => Components(typeName)
            .Where(c => !Scene.Own.Contains(c) && c.gameObject.activeInHierarchy)
            .GroupBy(c => c.transform.parent)
            .SelectMany(g => g.OrderBy(c => c is EnhancedScrollerCellView cell ? cell.dataIndex : c.transform.GetSiblingIndex()))
            .ToList();

        static string List(string typeName)
        {
            List<Component> clones = Clones(typeName);
            // Numbering starts at 1, as Press expects. The line for each clone joins its texts
            // with " | ". With no clones the result is empty and nothing is printed.
            return string.Join("\n", clones.Select((c, i) => $"{i + 1}. {string.Join(" | ", Texts(c))}"));
        }

        // The texts a component holds; one without text fields shows its child's label (a season button).
        static IEnumerable<string> Texts(Component c)
        {
            // Fields of any access are read, from the type and its bases up to MonoBehaviour.
            List<TMP_Text> texts = AllFields(c.GetType())
                .Where(f => typeof(TMP_Text).IsAssignableFrom(f.FieldType))
                .Select(f => f.GetValue(c) as TMP_Text)
                .ToList();
            // Falls back to the first text found in the component's children when no field holds
            // one.
            if (texts.Count == 0) texts.Add(c.GetComponentInChildren<TMP_Text>());
            // activeSelf is checked, so a text under an inactive parent is still listed. Newlines
            // are flattened so that each clone stays on one line.
            return texts.Where(t => t != null && t.gameObject.activeSelf && !string.IsNullOrEmpty(t.text))
                .Select(t => t.text.Replace("\n", " "));
        }

        /// <summary>
        /// "press EpisodeBtn 2" clicks the second clone. A third word names the Button field to
        /// click. Otherwise, a clone that is not itself a Button has its first Button field
        /// clicked.
        /// </summary>
        static string Press(string rest)
        {
            string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // The index is 1-based. 0, or a number past the last clone, throws
            // ArgumentOutOfRangeException.
            Component item = Clones(parts[0])[int.Parse(parts[1]) - 1];
            // A named field takes priority even when the clone is itself a Button.
            if (parts.Length < 3 && item is Button button) return Click(button);
            // The match is on exact type, so a field declared as a Button subclass is skipped.
            FieldInfo field = parts.Length > 2 ? Scene.Field(item, parts[2]) : AllFields(item.GetType()).First(f => f.FieldType == typeof(Button));
            return Click((Button)field.GetValue(item));
        }

        static string Type(string rest)
        {
            string[] parts = rest.Split(' ', 2);
            var input = (TMP_InputField)Value(parts[0]);
            // Everything after the path is the text, spaces included. With no text, the field is
            // emptied.
            input.text = parts.Length > 1 ? parts[1] : "";
            // onEndEdit is raised as finishing an edit would raise it.
            input.onEndEdit.Invoke(input.text);
            return null;
        }

        /// <summary>
        /// The number is the dropdown's 0-based option index, unlike Press's 1-based index.
        /// </summary>
        static string Pick(string rest)
        {
            string[] parts = rest.Split(' ');
            ((TMP_Dropdown)Value(parts[0])).value = int.Parse(parts[1]);
            return null;
        }

        static string Key(string name)
        {
            // Enum.Parse is case-sensitive, so the name must match a KeyCode member exactly, such
            // as "Escape".
            UnityHost.PressKey(Enum.Parse<KeyCode>(name));
            return null;
        }

        static string Mouse()
        {
            UnityHost.MoveMouse(5, 5);
            UnityHost.MouseClick(new Vector3(10, 10, 0));
            return null;
        }

        static string Wheel(string delta)
        {
            // The invariant culture makes "-1.5" parse the same on any machine.
            UnityHost.Wheel(float.Parse(delta, CultureInfo.InvariantCulture));
            return null;
        }

        static string Pause(string state)
        {
            // Only the exact word "on" pauses; any other word, including "On", resumes.
            UnityHost.SendApplicationPause(state == "on");
            return null;
        }

        // "Component.field" (or "Component.a.b"): the value a scene component holds.
        public static object Value(string path)
        {
            // The first segment is resolved by Find. Each further segment reads a field of any
            // access through Scene.Field. A null value in the middle of the path stops the walk
            // with a NullReferenceException.
            string[] parts = path.Split('.');
            object value = Find(parts[0]);
            foreach (string name in parts.Skip(1))
                value = Scene.Field(value, name).GetValue(value);
            return value;
        }

        static (Component, string) Member(string path)
        {
            // The last dot divides the path to the component from the member name. A path with no
            // dot throws, and so does a path whose value is not a Component.
            int dot = path.LastIndexOf('.');
            return ((Component)Value(path.Substring(0, dot)), path.Substring(dot + 1));
        }

        // The scene's own (not instantiated) component of that type.
        public static Component Find(string typeName) =>
            Components(typeName).FirstOrDefault(c => !c.gameObject.name.EndsWith("(Clone)"))
            ?? throw new ArgumentException("no component " + typeName);

        static IEnumerable<Component> Components(string typeName)
        {
            // Game types need their full name if they are declared in a namespace, while host
            // types match on simple name, and the first such match wins.
            System.Type type = Game.GetType(typeName) ?? Host.GetTypes().FirstOrDefault(t => t.Name == typeName)
                ?? throw new ArgumentException("no type " + typeName);
            // includeInactive is true, so hidden objects are found as well. A type that is not a
            // Component throws when the result is enumerated.
            return UnityEngine.Object.FindObjectsOfType(type, true).Cast<Component>();
        }

        static IEnumerable<FieldInfo> AllFields(System.Type type)
        {
            // DeclaredOnly at each level lists each field once and includes the private fields of
            // base classes. The walk stops at MonoBehaviour, so engine fields are left out.
            for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        /// <summary>
        /// The arms are tested in order, so the UI types come before Behaviour, which they derive
        /// from. Values that no arm matches, such as numbers, are printed as JSON.
        /// </summary>
        public static string Describe(object value) => value switch
        {
            null => "null",
            TMP_InputField input => $"\"{input.text}\" active={input.gameObject.activeInHierarchy}",
            TMP_Text text => $"\"{text.text}\" active={text.gameObject.activeInHierarchy}",
            TMP_Dropdown drop => $"value={drop.value} options=[{string.Join(", ", drop.options.Select(o => o.text))}]",
            Slider slider => $"value={slider.value}",
            Image image => $"sprite={(image.sprite == null ? "none" : image.sprite.name)} active={image.gameObject.activeInHierarchy}",
            VLCPlayerExample player => $"url={player.Url} playing={player.IsPlaying}",
            GameObject go => $"active={go.activeInHierarchy}",
            Behaviour b => $"enabled={b.enabled} active={b.gameObject.activeInHierarchy}",
            string s => s,
            ICollection list => $"count={list.Count}",
            _ => JsonConvert.SerializeObject(value),
        };
    }
}
