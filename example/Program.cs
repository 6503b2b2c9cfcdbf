// The start: the engine's part. Builds the scene, runs the frame loop at real pace and reads typed
// commands from standard input (see README). The log goes to standard output.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityStandIn;

public static class Program
{
    /// <summary>
    /// Steps the engine once each pass and takes at most one typed command per pass, until "quit",
    /// the end of input or Engine.QuitRequested.
    /// </summary>
    public static void Main()
    {
        Scene.Build();
        BlockingCollection<string> lines = new BlockingCollection<string>();
        // Reading blocks, so a background thread does it and the queue hands lines to the loop;
        // being a background thread, it does not keep the process alive.
        new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // At the end of input "quit" is queued after every line already read, so piped
            // commands all run first.
            lines.Add("quit");
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (!Engine.QuitRequested)
        {
            double now = clock.Elapsed.TotalSeconds;
            // During a wait the engine keeps stepping and commands stay queued: "wait 2" taken at
            // 1.3 s sets waitUntil to 3.3.
            if (now >= waitUntil && lines.TryTake(out string command))
            {
                // Two parts at most keep the rest of the line whole, so "look Main Camera" looks
                // up "Main Camera".
                string[] words = command.Trim().Split(' ', 2);
                if (words[0] == "quit") break;
                if (words[0] == "wait") waitUntil = now + float.Parse(words[1]);
                else if (words[0] == "show") Console.WriteLine(Commands.Show());
                else if (words[0] == "look") Console.WriteLine(Commands.Look(words[1]));
                else if (words[0] != string.Empty) Commands.Run(command.Trim());
            }
            // The step is capped at 0.1 s: after a 0.35 s stall it gets 0.1, and because last is
            // reset the rest of that time is dropped.
            Engine.Step((float)Math.Min(now - last, 0.1));
            last = now;
            Thread.Sleep(20);
        }
        Console.Out.Flush();
    }
}

/// <summary>
/// What a player does on the phone's screen, and what the scene's toggles set.
/// </summary>
public static class Commands
{
    public static void Run(string command)
    {
        string[] words = command.Split(' ');
        switch (words[0])
        {
            case "click":
                // Drops "click " (six characters) and keeps the spaces in the label, as in "click
                // Get coins".
                string label = command.Substring(6);
                // The first active, interactable button whose text starts with the label wins, so
                // a prefix like "Get" can match "Get coins".
                Button button = UnityEngine.Object.FindObjectsOfType<Button>()
                    .FirstOrDefault(b => b.interactable && b.GetComponentInChildren<Text>().text.StartsWith(label));
                if (button == null) Console.WriteLine("No active button " + label);
                else ExecuteEvents.Execute(button.gameObject, new PointerEventData(null), ExecuteEvents.pointerClickHandler);
                return;
            case "tap":
                pointer(words[1], 0);
                return;
            case "drag":
                pointer(words[1], float.Parse(words[2]));
                return;
            case "key":
                Engine.PressKey(Enum.Parse<KeyCode>(words[1]));
                return;
            case "compass":
                Engine.CompassHeading = float.Parse(words[1]);
                return;
        }
        // Any other first word names an active object; then "member=value" sets a public field or
        // property and "Method args" calls a public method, as in "GlobalCode Score=10" or
        // "GlobalCode AddHealth -30".
        GameObject target = GameObject.Find(words[0]);
        if (target == null)
        {
            Console.WriteLine("No active object " + words[0]);
        }
        else if (words.Length > 1 && words[1].Contains('='))
        {
            set(target, words[1].Split('=')[0], words[1].Split('=')[1]);
        }
        else if (words.Length > 1)
        {
            call(target, words[1], words.Length > 2 ? string.Join(" ", words.Skip(2)) : null);
        }
    }

    /// <summary>
    /// The active screen, each visible message and each visible text.
    /// </summary>
    public static string Show()
    {
        GameObject global = GameObject.Find("GlobalCode");
        GameController game = global.GetComponent<GameController>();
        string screen = game.Scenes.Where(s => s.Value.activeSelf).Select(s => s.Key).FirstOrDefault();
        Transform canvas = GameObject.Find("GameMessage").GetComponentInChildren<Canvas>().transform;
        // Message panels are the canvas children that have a CanvasGroup, which leaves out the
        // Close button.
        string[] open = Enumerable.Range(0, canvas.childCount).Select(i => canvas.GetChild(i).gameObject)
            .Where(p => p.activeSelf && p.GetComponent<CanvasGroup>() != null).Select(p => p.name).ToArray();
        // FindObjectsOfType lists only active objects, so texts on hidden screens are left out; "
        // / " keeps each text on one line.
        string[] texts = UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.text != string.Empty)
            .Select(t => "  " + t.gameObject.name + ": " + t.text.Replace("\n", " / ")).ToArray();
        return "screen: " + screen + "\nmessages: " + string.Join(", ", open) + "\ncoins: " + game.GameCoins
            + " score: " + game.Score + " health: " + game.HealthPercent + " energy: " + game.EnergyPercent
            + "\n" + string.Join("\n", texts);
    }

    /// <summary>
    /// An object's position and heading, whether it is active, and the clip its Animator plays.
    /// </summary>
    public static string Look(string name)
    {
        // The fallback also finds inactive objects, so a hidden object reports "inactive" and
        // "gone" means no object of that name exists.
        GameObject o = GameObject.Find(name) ?? Resources.FindObjectsOfTypeAll<GameObject>().FirstOrDefault(g => g.name == name);
        if (o == null) return name + ": gone";
        Animator animator = o.GetComponent<Animator>();
        AnimatorClipInfo[] clips = animator == null ? new AnimatorClipInfo[0] : animator.GetCurrentAnimatorClipInfo(0);
        return name + ": position " + o.transform.position + " heading " + o.transform.rotation.eulerAngles.y.ToString("F1")
            + (o.activeInHierarchy ? " active" : " inactive") + (clips.Length > 0 ? " clip " + clips[0].clip.name : string.Empty);
    }

    static void pointer(string name, float dx)
    {
        GameObject target = GameObject.Find(name);
        PointerEventData data = new PointerEventData(null);
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
        if (dx != 0)
        {
            // The mouse moves before the drag event so its handler sees the shift; at
            // CameraController's DragSpeed of 0.2, 50 pixels would turn its camera 10 degrees.
            Engine.MousePosition += new Vector3(dx, 0, 0);
            ExecuteEvents.Execute(target, data, ExecuteEvents.dragHandler);
        }
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
    }

    /// <summary>
    /// The first behaviour with a public method of that name taking no parameter or one wins; the
    /// text is converted to the parameter type, so "AddHealth -30" passes -30f.
    /// </summary>
    static void call(GameObject target, string method, string argument)
    {
        foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
        {
            MethodInfo info = behaviour.GetType().GetMethods().FirstOrDefault(m => m.Name == method
                && m.GetParameters().Length == (argument == null ? 0 : 1));
            if (info != null)
            {
                object[] arguments = argument == null ? new object[0]
                    : new[] { Convert.ChangeType(argument, info.GetParameters()[0].ParameterType) };
                info.Invoke(behaviour, arguments);
                return;
            }
        }
        Console.WriteLine("No method " + method + " on " + target.name);
    }

    /// <summary>
    /// A public field is preferred over a property of the same name; behaviours with neither are
    /// skipped, and only the first that has one is set.
    /// </summary>
    static void set(GameObject target, string member, string value)
    {
        foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
        {
            Type type = behaviour.GetType();
            FieldInfo field = type.GetField(member);
            PropertyInfo property = type.GetProperty(member);
            if (field != null) field.SetValue(behaviour, Convert.ChangeType(value, field.FieldType));
            else if (property != null) property.SetValue(behaviour, Convert.ChangeType(value, property.PropertyType));
            else continue;
            return;
        }
        Console.WriteLine("No member " + member + " on " + target.name);
    }
}
