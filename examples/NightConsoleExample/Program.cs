// The NightConsole example: the host's part for the ZendeVik library's in-game console. It builds a scene
// holding the console and a few objects, then feeds each line of standard input to it as typed input.
using System;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZendeVik.NightConsole;
using ZendeVik.NightConsole.UI;

namespace NightConsoleExample
{
    public static class Program
    {
        public static TextMeshProUGUI LogText { get; private set; }
        public static TMP_InputField InputField { get; private set; }

        // Plain lines are commands; ":press KEY", ":type TEXT", ":click X Y" and ":wait S" are host input.
        public static void Main()
        {
            var output = Console.Out;
            Console.SetOut(Console.Error); // the player log (every Debug line) goes to standard error
            Host.Start();
            Host.Load(Build);
            Host.Frame();
            output.WriteLine(LogText.text);
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                string typed = InputField.text, gained = Enter(line);
                if (gained.Length > 0) output.WriteLine(gained);
                if (InputField.text != typed && InputField.text.Length > 0) output.WriteLine($"[input] {InputField.text}");
            }
        }

        /// <summary>Gives one line of input to the running scene; returns what the console's log gained (all of it if it was cleared).</summary>
        public static string Enter(string line)
        {
            string before = LogText.text;
            try { Feed(line); }
            catch (Exception e) { Debug.LogException(e); } // as in Unity: a script's exception is logged, play goes on
            string now = LogText.text;
            return now.StartsWith(before, StringComparison.Ordinal) ? now.Substring(before.Length).TrimStart('\n') : now;
        }

        static void Feed(string line)
        {
            string[] word = line.Split(' ', 2);
            string rest = word.Length > 1 ? word[1] : "";
            switch (line.StartsWith(":") ? word[0] : "")
            {
                case "": // typed into the input field and submitted with Return, as a player does
                    InputField.text = line;
                    Host.Tap(KeyCode.Return);
                    break;
                case ":press": Host.Tap(Enum.Parse<KeyCode>(rest, true)); break;
                case ":type": InputField.text = rest; Host.Frame(); break;
                case ":click":
                    string[] xy = rest.Split(' ');
                    Host.MousePosition = new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0f);
                    Host.Tap(KeyCode.Mouse0);
                    break;
                case ":wait": Host.Run(float.Parse(rest, CultureInfo.InvariantCulture)); break;
                default: Console.Error.WriteLine($"Unknown host input '{word[0]}'"); break;
            }
        }

        /// <summary>The scene builder (run it through Host.Load): the console with its UI, a camera and a few objects.</summary>
        public static void Build()
        {
            // The suggestion item prefab, as the asset database holds it (under an inactive holder, so it never
            // wakes): a Button with an Outline child and a text child.
            var assets = new GameObject("Assets");
            assets.SetActive(false);
            var template = Child("SuggestionTemplate", assets);
            template.AddComponent<Button>();
            Child("Outline", template).AddComponent<Outline>().enabled = false;
            Child("Text", template).AddComponent<TextMeshProUGUI>();
            Host.RegisterResource("Prefabs/Core/UI/SuggestionTemplate", template);

            var console = new GameObject("NightConsole").AddComponent<NightConsole>();
            var ui = Child("Console UI", console.gameObject);
            LogText = Child("Log", ui).AddComponent<TextMeshProUGUI>();
            InputField = Child("Input", ui).AddComponent<TMP_InputField>();
            var box = Child("Suggestions", ui).AddComponent<SuggestionBox>();
            var list = Child("List", box.gameObject);
            Serialize(box, "mainUI", list);
            Serialize(box, "content", Child("Content", list).transform);
            Serialize(console, "ui", ui);
            Serialize(console, "experimentalSuggestions", true);
            Serialize(console, "consoleLog", LogText);
            Serialize(console, "consoleViewport", Child("View", ui).AddComponent<ScrollRect>());
            Serialize(console, "consoleInput", InputField);
            Serialize(console, "suggestiveBox", box);

            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.transform.position = new Vector3(0f, 0f, -10f);
            var table = new GameObject("Table", typeof(BoxCollider));
            table.transform.position = new Vector3(0f, -1f, 0f);
            table.GetComponent<BoxCollider>().size = new Vector3(4f, 1f, 4f);
            var cube = Child("Cube", table);
            cube.AddComponent<BoxCollider>();
            cube.transform.localPosition = new Vector3(0f, 1f, 0f); // at the screen's centre
            var ball = new GameObject("Ball", typeof(BoxCollider), typeof(Rigidbody));
            ball.transform.position = new Vector3(3f, 0f, 0f); // at screen point (1241, 540)
            ball.GetComponent<Rigidbody>().isKinematic = true;
        }

        static GameObject Child(string name, GameObject parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // What the inspector does: sets a serialized field before the scene wakes.
        static void Serialize(object target, string field, object value) =>
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
    }
}
