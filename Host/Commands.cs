// The host's part in place of the Unity player's input and screen: typed taps reach the game's
// components as a player's buttons, clicks and typing would, and `show` prints what is on screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Each command names a component as Type.member or Type[n].member and reaches it by
    /// reflection; any exception thrown here, such as a bad number or an unknown type, reaches
    /// Program's loop, which prints its message.
    /// </summary>
    public class Commands
    {
        private readonly Scene scene;

        public Commands(Scene scene)
        {
            this.scene = scene;
        }

        /// <summary>Runs one command line; returns what it prints, or null for `quit`.</summary>
        public string Run(string line)
        {
            // At most three pieces, the last keeping its inner spaces, so `type Page.field two
            // words` sets the text "two words", while `tap` splits that rest again into arguments.
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            switch (words[0])
            {
                case "quit":
                    return null;
                case "show":
                    return Show();
                case "wait":
                    // Invariant culture reads `wait 0.5` with a dot on any system locale.
                    Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    return "";
                // Without a target, `type` and `tap` fall to default and print unknown command.
                case "type" when words.Length > 1:
                    return Type(words[1], words.Length > 2 ? words[2] : "");
                case "tap" when words.Length > 1:
                    return Tap(words[1], words.Length > 2 ? words[2].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new string[0]);
                default:
                    return "unknown command: " + line;
            }
        }

        private string Show()
        {
            var output = new StringBuilder();
            // The cast prints a layer name because Scene builds the layer array in Layer order, so
            // each index equals its enum value.
            output.AppendLine("layer: " + (Layer)scene.Locator.interfaceManager.currentLayer);
            foreach (GameObject gameObject in SceneObjects().Where(o => o.activeInHierarchy))
            {
                // An object's Text wins; the InputField is read only when there is no Text or its
                // text is null.
                string text = gameObject.GetComponent<Text>()?.text ?? gameObject.GetComponent<InputField>()?.text;
                // A line reads like `UI/Lobby/LobbyPage/countdown/countdownText: ` followed by
                // that text.
                if (!string.IsNullOrEmpty(text)) output.AppendLine(Path(gameObject) + ": " + text);
            }
            return output.ToString();
        }

        private string Type(string target, string text)
        {
            (Component component, string fieldName) = Find(target);
            FieldInfo field = component.GetType().GetField(fieldName);
            if (field == null) return "no field " + target;
            // A field holding a UI element keeps its reference and gets new contents, e.g. `type
            // NewGamePage.betSlider 7` sets that Slider's value to 7; any other field, including a
            // null one, is replaced by the converted text.
            switch (field.GetValue(component))
            {
                case InputField input: input.text = text; break;
                case Text label: label.text = text; break;
                case Slider slider: slider.value = float.Parse(text, CultureInfo.InvariantCulture); break;
                case Dropdown dropdown: dropdown.value = int.Parse(text); break;
                default: field.SetValue(component, Convert(text, field.FieldType)); break;
            }
            return "";
        }

        private string Tap(string target, string[] args)
        {
            (Component component, string methodName) = Find(target);
            foreach (MethodInfo method in component.GetType().GetMethods().Where(m => m.Name == methodName))
            {
                ParameterInfo[] parameters = method.GetParameters();
                int given = parameters.Count(p => Typed(p.ParameterType));
                // given counts parameters a word can fill, and the lower bound leaves out optional
                // ones: for M(int a, string b = "x", Action done) one or two words fit, while zero
                // or three skip this overload.
                if (args.Length > given || args.Length < parameters.Count(p => !p.IsOptional && Typed(p.ParameterType))) continue;
                var values = new object[parameters.Length];
                int next = 0;
                // Words go to typed parameters in order; untyped ones get null, and typed ones
                // past the last word get their default, so `tap T.M 3` passes 3, "x", null.
                for (int i = 0; i < parameters.Length; i++)
                {
                    Type type = parameters[i].ParameterType;
                    if (!Typed(type)) values[i] = null;
                    else if (next < args.Length) values[i] = Convert(args[next++], type);
                    else values[i] = parameters[i].DefaultValue;
                }
                // Exceptions inside the game method are unwrapped and logged, and the command
                // still prints nothing; a conversion error happens before Invoke and propagates
                // instead.
                try
                {
                    method.Invoke(component, values);
                }
                catch (TargetInvocationException e)
                {
                    UnityEngine.Debug.LogException(e.InnerException);
                }
                return "";
            }
            return "no method " + target + " for " + args.Length + " arguments";
        }

        /// <summary>`Type.member` or `Type[n].member`: the n-th active component of that type
        /// (the first one in the scene when none is active).</summary>
        private (Component, string) Find(string target)
        {
            // The member follows the last dot, so `ChatPanel[1].Reset` gives type ChatPanel, index
            // 1 and member Reset.
            int dot = target.LastIndexOf('.');
            string typeName = target.Substring(0, dot);
            int index = 0;
            int bracket = typeName.IndexOf('[');
            if (bracket >= 0)
            {
                index = int.Parse(typeName.Substring(bracket + 1).TrimEnd(']'));
                typeName = typeName.Substring(0, bracket);
            }
            // Looked up by simple name in the game's assembly; the first Component type with that
            // name is used, whatever its namespace.
            Type type = typeof(Login).Assembly.GetTypes().FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t))
                ?? throw new ArgumentException("no component " + typeName);
            List<Component> found = SceneObjects().Select(o => o.GetComponent(type)).Where(c => c != null).ToList();
            List<Component> active = found.Where(c => c.gameObject.activeInHierarchy).ToList();
            // Inactive components count only when none is active, which lets a command reach a
            // part on a layer that is not shown yet.
            List<Component> candidates = active.Count > 0 ? active : found;
            if (index >= candidates.Count) throw new ArgumentException("no " + typeName + "[" + index + "]");
            return (candidates[index], target.Substring(dot + 1));
        }

        /// <summary>Whether a parameter is typed in; the others (callbacks, event data) get null.</summary>
        private static bool Typed(Type type) =>
            type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);

        private object Convert(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type == typeof(int)) return int.Parse(text);
            if (type == typeof(float)) return float.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(UIManagerEventHelper) && Enum.TryParse(text, out Layer layer)) return scene.Layers[layer];
            // Ordering by !activeInHierarchy puts active objects first, since false sorts before
            // true, and keeps scene order within each group, so an active object wins a shared
            // name.
            GameObject named = SceneObjects().OrderBy(o => !o.activeInHierarchy).FirstOrDefault(o => o.name == text);
            if (type == typeof(GameObject)) return named;
            if (typeof(Component).IsAssignableFrom(type)) return named?.GetComponent(type);
            return null;
        }

        /// <summary>
        /// Each object is walked up to its topmost ancestor and kept only if that is scene.Root,
        /// which leaves out the Prefabs tree.
        /// </summary>
        private IEnumerable<GameObject> SceneObjects() => Engine.Objects.Where(o =>
        {
            Transform top = o.transform;
            while (top.parent != null) top = top.parent;
            return top == scene.Root.transform;
        });

        private string Path(GameObject gameObject)
        {
            string path = gameObject.name;
            for (Transform parent = gameObject.transform.parent; parent != null && parent != scene.Root.transform; parent = parent.parent)
                path = parent.name + "/" + path;
            return path;
        }
    }
}
