// Plays Ordinary Day on the Unity stand-in from typed lines: the host's part (scenes, input, frames).
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static void Main()
    {
        Host.Start();
        Scenes.Register();
        SceneManager.LoadSceneAsync(0);
        Host.Frame();
        string line;
        while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#")) continue;
            Console.WriteLine("> " + string.Join(' ', a));
            try { if (!Command(a)) Console.WriteLine($"Unknown command '{line.Trim()}' (wait, press, hold, mouse, point, click, set, screen)"); }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) { Console.WriteLine($"Bad arguments: {e.Message}"); }
        }
    }

    static bool Command(string[] a)
    {
        switch (a[0].ToLowerInvariant())
        {
            case "wait": Wait(Num(a[1])); return true;
            case "press": if (Key(a[1], out var k)) Host.Tap(k); return true;
            case "hold": if (Key(a[1], out k)) { Host.Press(k); Wait(Num(a[2])); Host.Release(k); } return true;
            case "mouse":
                Host.SetAxis("Mouse X", Num(a[1]));
                Host.SetAxis("Mouse Y", Num(a[2]));
                Host.Frame();
                Host.SetAxis("Mouse X", 0);
                Host.SetAxis("Mouse Y", 0);
                return true;
            case "point":
                var ui = Point(a[1]);
                if (ui != null) Console.WriteLine($"pointer over {ui.name}, scale {ui.transform.localScale.x.ToString("0.00", Inv)}");
                return true;
            case "click":
                if (Point(a[1]) == null) return true;
                Host.Press(KeyCode.Mouse0);
                Host.Frame();
                Host.Release(KeyCode.Mouse0);
                Host.Frame();
                return true;
            case "set": Set(a[1], a[2]); return true;
            case "screen": Show(); return true;
        }
        return false;
    }

    static float Num(string s) => float.Parse(s, Inv);
    static void Wait(float seconds) => Host.RunUntil(() => Host.QuitRequested, seconds);

    static bool Key(string name, out KeyCode key)
    {
        if (Enum.TryParse(name, true, out key) && !int.TryParse(name, out _)) return true;
        Console.WriteLine($"Unknown key '{name}'");
        return false;
    }

    static GameObject Find(string name)
    {
        var go = GameObject.Find(name);
        if (go == null || !(go.transform is RectTransform)) { Console.WriteLine($"No UI element '{name}' on screen"); return null; }
        return go;
    }

    // The pointer moves over the element's centre and stays there for a frame.
    static GameObject Point(string name)
    {
        var go = Find(name);
        if (go == null) return null;
        Host.MousePosition = go.transform.position;
        Host.Frame();
        return go;
    }

    // Changes a control as a user does: through its value, which raises onValueChanged.
    static void Set(string name, string value)
    {
        var go = Find(name);
        if (go == null) return;
        if (go.GetComponent<Slider>() is Slider s) s.value = Num(value);
        else if (go.GetComponent<Toggle>() is Toggle t) t.isOn = value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("on", StringComparison.OrdinalIgnoreCase);
        else if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown d) d.value = int.Parse(value, Inv);
        else { Console.WriteLine($"'{name}' is not a slider, toggle or dropdown"); return; }
        Host.Frame();
    }

    static string F(float f) => f.ToString("0.00", Inv);
    static string V(Vector3 v) => $"({F(v.x)}, {F(v.y)}, {F(v.z)})";

    static void Show()
    {
        var scene = SceneManager.GetActiveScene();
        Console.WriteLine($"== scene {scene.buildIndex} {scene.name}, time {F(Time.time)}, cursor {Cursor.lockState}{(Cursor.visible ? "" : " hidden")}");
        var fade = GameObject.Find("Fade")?.GetComponent<Image>();
        if (fade != null) Console.WriteLine($"fade alpha {F(fade.color.a)}");
        if (GameManager.instance != null)
            Console.WriteLine("mixer " + string.Join(", ", new[] { "MasterVolume", "SFXVolume", "MusicVolume", "VoiceVolume" }.Select(p => $"{p} {F(GameManager.GetMixerValue(p))}")));
        foreach (var t in UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => !string.IsNullOrEmpty(t.text)))
            Console.WriteLine($"text {t.name}: \"{t.text}\"");
        foreach (var s in UnityEngine.Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying))
            Console.WriteLine($"sound {s.name}: {s.clip.name} at {F(s.time)} s, volume {F(s.volume)}");
        var player = UnityEngine.Object.FindObjectOfType<PlayerControlModule>();
        if (player == null) return;
        var look = player.view.transform.eulerAngles;
        Console.WriteLine($"player at {V(player.transform.position)}, yaw {F(look.y)}, pitch {F(look.x > 180 ? look.x - 360 : look.x)}, view height {F(player.view.transform.localPosition.y)}");
        Console.WriteLine($"crosshair {(player.UIModule.crosshair.enabled ? player.UIModule.crosshair.color.ToString() : "hidden")}, pause menu {(player.UIModule.pauseMenu.activeSelf ? "open" : "closed")}");
        var quest = player.ObjectiveHandler.currentQuest;
        if (quest != null)
            foreach (var o in quest.objectives) Console.WriteLine($"objective [{quest.questName}] {o.objectiveName}: {o.state}");
    }
}
