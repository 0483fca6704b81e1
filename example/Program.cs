// The host: loads the scene, runs the frames at 60 per second of game time and takes typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

public static class Program
{
    const string Usage = "commands: click PATH | toggle PATH (on; one outside a group flips) | type PATH TEXT | hold SECONDS | wait SECONDS | pause SECONDS | show | quit";

    public static int Main(string[] args)
    {
        var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DrawShape");
        TextReader input = Console.In;
        // --data takes the next argument as the folder; any other argument is a script file, and
        // if several are named the last one is read. A trailing --data with nothing after it
        // becomes a file name.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
            {
                data = args[++i];
            }
            else
            {
                input = new StreamReader(args[i]);
            }
        }
        Console.WriteLine("Draw Shape, data in " + data + ". " + Usage);
        // Loaded before any command, since every command works on the objects it builds.
        Scene.Load(data);
        string line;
        while ((line = input.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line.Trim());
            // Only quit stops early; otherwise the end of input does, and the exit code is 0
            // either way.
            if (!Run(line.Trim()))
            {
                break;
            }
        }
        return 0;
    }

    /// <summary>
    /// Carries out one command; false on quit.
    /// </summary>
    public static bool Run(string command)
    {
        // At most three parts, so typed text keeps its inner spaces: "type Form/Name Ann Lee"
        // gives type, Form/Name and "Ann Lee".
        var parts = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var verb = parts[0];
        // Null when missing: Seconds then throws FormatException and Find returns null, so both
        // end in a message.
        var argument = parts.Length > 1 ? parts[1] : null;
        try
        {
            switch (verb)
            {
                case "quit":
                    return false;
                case "show":
                    Show();
                    return true;
                case "wait":
                    EngineHost.Run(Seconds(argument));
                    return true;
                case "hold":
                    // The touch stays down for the whole span; one frame after the release lets
                    // the game see it end.
                    Input.SetTouch(true);
                    EngineHost.Run(Seconds(argument));
                    Input.SetTouch(false);
                    EngineHost.Frame();
                    return true;
                case "pause":
                    EngineHost.SendApplicationPause(true);
                    // Real-time sleep with no frames running; one frame after resuming lets the
                    // game handle the resume.
                    Thread.Sleep(TimeSpan.FromSeconds(Seconds(argument)));
                    EngineHost.SendApplicationPause(false);
                    EngineHost.Frame();
                    return true;
                case "click":
                case "toggle":
                case "type":
                    // An object without the verb's component, or with a non-interactable button or
                    // toggle, gets the can't-take message.
                    var target = Find(argument);
                    if (target == null)
                    {
                        Console.WriteLine("no object at " + argument);
                    }
                    else if (!target.activeInHierarchy)
                    {
                        Console.WriteLine(argument + " is not shown");
                    }
                    else if (verb == "click" && target.GetComponent<Button>() is Button button && button.interactable)
                    {
                        button.onClick.Invoke();
                    }
                    else if (verb == "toggle" && target.GetComponent<Toggle>() is Toggle toggle && toggle.interactable)
                    {
                        // A grouped toggle is always set on; an ungrouped one flips, e.g. on
                        // becomes off.
                        toggle.isOn = toggle.group != null || !toggle.isOn;
                    }
                    else if (verb == "type" && target.GetComponent<InputField>() is InputField field)
                    {
                        field.text = parts.Length > 2 ? parts[2] : string.Empty;
                    }
                    else
                    {
                        Console.WriteLine(argument + " can't take " + verb);
                    }
                    // One frame runs after every click, toggle or type, even a refused one.
                    EngineHost.Frame();
                    return true;
            }
            Console.WriteLine("unknown command: " + command + ". " + Usage);
        }
        catch (FormatException)
        {
            Console.WriteLine("not a number of seconds: " + argument);
        }
        return true;
    }

    static float Seconds(string text)
    {
        // Invariant culture, so "0.5" parses on any locale; null becomes empty text and fails with
        // FormatException.
        return float.Parse(text ?? string.Empty, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A path names objects one under another, each at any depth below the one before, e.g.
    /// UIStartGameManager/BtnPlay; NAME#2 takes the second object of that name.
    /// </summary>
    public static GameObject Find(string path)
    {
        IEnumerable<GameObject> candidates = EngineHost.Roots.SelectMany(Tree);
        GameObject found = null;
        foreach (var segment in (path ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            var name = segment.Split('#')[0];
            // The number after # counts matches from 1; no #, or a part that is not a number,
            // means 1, and 0 or less also gives the first, as Skip ignores such counts.
            var index = segment.Contains('#') && int.TryParse(segment.Split('#')[1], out var n) ? n : 1;
            var matches = candidates.Where(o => o.name == name).ToList();
            // Shown matches come before hidden ones, each in tree order: of hidden A, shown B and
            // shown C, #2 is C and #3 is A.
            found = matches.Where(o => o.activeInHierarchy).Concat(matches.Where(o => !o.activeInHierarchy)).Skip(index - 1).FirstOrDefault();
            if (found == null)
            {
                return null;
            }
            // The next segment searches any depth under this match, but not the match itself;
            // there is no backtracking to other same-named matches.
            candidates = Tree(found).Skip(1);
        }
        return found;
    }

    static IEnumerable<GameObject> Tree(GameObject root)
    {
        yield return root;
        for (int i = 0; i < root.transform.childCount; i++)
        {
            foreach (var child in Tree(root.transform.GetChild(i).gameObject))
            {
                yield return child;
            }
        }
    }

    static string PathOf(GameObject go)
    {
        var path = go.name;
        // Duplicates are counted among direct siblings only, or among the roots for a root object.
        var siblings = go.transform.parent == null ? EngineHost.Roots.ToList()
            : Enumerable.Range(0, go.transform.parent.childCount).Select(i => go.transform.parent.GetChild(i).gameObject).ToList();
        var same = siblings.Where(o => o.name == go.name && o.activeInHierarchy).ToList();
        if (same.Count > 1)
        {
            // The suffix is added only when two or more shown siblings share the name, e.g. the
            // second of two Star children gives Star#2; Show passes only shown objects, so IndexOf
            // finds go.
            path += "#" + (same.IndexOf(go) + 1);
        }
        return go.transform.parent == null ? path : PathOf(go.transform.parent.gameObject) + "/" + path;
    }

    /// <summary>
    /// Prints what the screen shows: texts, buttons, toggles, input fields, level images, lines and coins.
    /// </summary>
    public static void Show()
    {
        // Shown objects in Find's tree order; one object prints a line for each check below that
        // it meets.
        foreach (var go in EngineHost.Roots.SelectMany(Tree).Where(o => o.activeInHierarchy))
        {
            if (go.GetComponent<Text>() is Text text && !string.IsNullOrEmpty(text.text))
            {
                Console.WriteLine("  text   " + PathOf(go) + ": " + text.text.Replace("\n", " "));
            }
            if (go.GetComponent<Button>() is Button button)
            {
                Console.WriteLine("  button " + PathOf(go) + (button.interactable ? "" : " (can't be pressed)"));
            }
            if (go.GetComponent<Toggle>() is Toggle toggle)
            {
                Console.WriteLine("  toggle " + PathOf(go) + (toggle.isOn ? " on" : " off"));
            }
            if (go.GetComponent<InputField>() is InputField field)
            {
                Console.WriteLine("  input  " + PathOf(go) + ": " + field.text);
            }
            // An object with only its transform and one of these name prefixes is listed, so a
            // plain placeholder still appears.
            if (go.GetComponents<Component>().Length == 1 && new[] { "Btn", "Icon", "Star", "Image", "Panel" }.Any(go.name.StartsWith))
            {
                Console.WriteLine("  shown  " + PathOf(go));
            }
            // An Image with a PolygonCollider2D counts as a level image; its fill prints with two
            // decimals.
            if (go.GetComponent<PolygonCollider2D>() != null && go.GetComponent<Image>() is Image image)
            {
                Console.WriteLine("  level  " + PathOf(go) + string.Format(CultureInfo.InvariantCulture, " fill {0:F2}", image.fillAmount));
            }
        }
        foreach (var line in VectorLine.Lines)
        {
            // Sums distances between consecutive drawn points: (0,0), (3,4), (3,10) give 5 + 6 =
            // 11.00; with under two drawn points the range is empty and the length is 0.
            var length = Enumerable.Range(1, Math.Max(0, line.DrawnPoints - 1)).Sum(i => Vector2.Distance(line.points2[i - 1], line.points2[i]));
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  line   {0}: {1} of {2} points drawn, length {3:F2}", line.name, line.DrawnPoints, line.points2.Length, length));
        }
        Console.WriteLine("  coins  " + GameDataManager.SharedInstance.Money);
    }
}
