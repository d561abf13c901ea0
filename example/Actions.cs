// The example host's user actions: one line each, read between frames (see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Esri.ArcGISMapsSDK.Components;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Turns one text command into input on the example scene: Find resolves object paths, and the
/// pointer helpers call the UI handlers directly instead of going through a raycast.
/// </summary>
public class Actions
{
    private readonly Scene _scene;

    public Actions(Scene scene)
    {
        _scene = scene;
    }

    /// <summary>Runs one action; returns the seconds to wait before the next one, or -1 to quit.</summary>
    public float Run(string line)
    {
        // Split keeps quoted text as one word, so `type Canvas/RouteSearch/From "Berlin Mitte"`
        // gives three words, the last being `Berlin Mitte`.
        var words = Split(line);
        // A blank line yields no words and returns 0, so the host goes on to the next line without
        // waiting.
        if (words.Count == 0) return 0;
        try
        {
            switch (words[0])
            {
                // Each click presses the left button, ticks one frame and then delivers
                // OnPointerClick with a click count of 1.
                case "click": Click(Find(words[1]), 1); break;
                // A double click is two full clicks, the second with clickCount 2, so two frames
                // pass.
                case "doubleclick": Click(Find(words[1]), 1); Click(Find(words[1]), 2); break;
                // These presses only push the button through the input layer and set the pointer
                // target; no frame passes and no click handler is called here.
                case "rightclick": Press(Find(words[1]), 1); break;
                case "leftclick": Press(Find(words[1]), 0); break;
                // The first path is the dragged item and the second is where it is dropped.
                case "drag": Drag(Find(words[1]), Find(words[2])); break;
                // The words after the path are joined with single spaces, so `type X a   b` sets
                // "a b"; use quotes to keep runs of spaces.
                case "type": Type(Find(words[1]), string.Join(" ", words.Skip(2))); break;
                // KeyCode names match ignoring case, as in `key escape`; an unknown name throws
                // ArgumentException, which is reported below.
                case "key": Input.PressKey(Enum.Parse<KeyCode>(words[1], true)); break;
                // The invariant culture is used, so `wait 1.5` holds the next action for 1.5
                // seconds of engine time.
                case "wait": return float.Parse(words[1], CultureInfo.InvariantCulture);
                case "tree": Console.Write(Tree()); break;
                case "quit": return -1;
                default: Console.WriteLine("unknown action: " + words[0]); break;
            }
        }
        catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
        {
            // A missing word makes the list indexer throw ArgumentOutOfRangeException, which is an
            // ArgumentException, so it lands here too; the action is reported and the run goes on.
            Console.WriteLine("action failed: " + e.Message);
        }
        return 0;
    }

    private static List<string> Split(string line)
    {
        var words = new List<string>();
        var word = new StringBuilder();
        var quoted = false;
        // The appended space flushes the last word; quote characters toggle quoting and are
        // dropped, so `""` adds no word at all.
        foreach (var c in line.Trim() + " ")
        {
            if (c == '"') quoted = !quoted;
            else if (c == ' ' && !quoted)
            {
                if (word.Length > 0) words.Add(word.ToString());
                word.Clear();
            }
            else word.Append(c);
        }
        return words;
    }

    /// <summary>PATH: names from a root separated by '/', '#N' for the Nth child.</summary>
    public static GameObject Find(string path)
    {
        // The search starts at the scene roots, and each part narrows it to the children of the
        // object just found.
        IEnumerable<Transform> level = EngineHost.Roots.Select(r => r.transform);
        Transform found = null;
        foreach (var part in path.Split('/'))
        {
            var list = level.ToList();
            // "#N" picks the Nth child counting from zero, so "Canvas/#0" is Canvas's first child;
            // a part like "#x" that is not a number is matched as a name, and a name matches the
            // first sibling with exactly that name.
            found = part.StartsWith("#") && int.TryParse(part.Substring(1), out var n)
                ? (n < list.Count ? list[n] : null)
                : list.FirstOrDefault(t => t.gameObject.name == part);
            // A part that matches nothing fails the whole path, and the message names the full
            // path.
            if (found == null) throw new ArgumentException("no object at " + path);
            level = Children(found);
        }
        return found.gameObject;
    }

    private static IEnumerable<Transform> Children(Transform t)
    {
        for (var i = 0; i < t.childCount; i++) yield return t.GetChild(i);
    }

    /// <summary>
    /// Sets the host's EventSystem.PointerTarget and returns event data whose current and press
    /// raycasts both point at the target, at the current mouse position.
    /// </summary>
    private static PointerEventData Pointer(GameObject target, PointerEventData.InputButton button, int clicks)
    {
        EventSystem.PointerTarget = target;
        var result = new RaycastResult { gameObject = target };
        return new PointerEventData(EventSystem.current)
        {
            button = button, clickCount = clicks, position = Input.mousePosition,
            pointerCurrentRaycast = result, pointerPressRaycast = result
        };
    }

    private static void Press(GameObject target, int button)
    {
        // Called for its effect on the pointer target; the event data it builds is dropped.
        Pointer(target, (PointerEventData.InputButton)button, 1);
        Input.PressMouseButton(button);
    }

    private static void Click(GameObject target, int clicks)
    {
        Press(target, 0);
        // The button goes down a frame before it is released, which is when the click arrives.
        EngineHost.Tick(Program.FrameStep);
        // Checked after the frame, because the press may have hidden the target.
        if (!target.activeInHierarchy) throw new ArgumentException(target.name + " is not active");
        var data = Pointer(target, PointerEventData.InputButton.Left, clicks);
        // As the event system does, the click goes to the nearest object upwards that handles clicks;
        // buttons and toggles are click handlers too.
        var t = target.transform;
        while (t != null && t.GetComponent<IPointerClickHandler>() == null) t = t.parent;
        // Reached when neither the target nor any ancestor has a click handler.
        if (t == null) throw new ArgumentException(target.name + " does not take clicks");
        // Every click handler on that one object gets the same event data.
        foreach (var handler in t.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(data);
    }

    private static void Drag(GameObject item, GameObject target)
    {
        // Begin, drag and end handlers are looked up on the item only; the item stays pointerDrag
        // throughout, while the raycast moves from the item to the target.
        var data = Pointer(item, PointerEventData.InputButton.Left, 1);
        data.pointerDrag = item;
        foreach (var h in item.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(data);
        data = Pointer(target, PointerEventData.InputButton.Left, 1);
        data.pointerDrag = item;
        foreach (var h in item.GetComponents<IDragHandler>()) h.OnDrag(data);
        foreach (var h in item.GetComponents<IEndDragHandler>()) h.OnEndDrag(data);
    }

    private static void Type(GameObject target, string text)
    {
        // Only an input field on the object itself counts, not one on a child.
        var field = target.GetComponent<TMP_InputField>() ?? throw new ArgumentException(target.name + " has no input field");
        field.ActivateInputField();
        // The new text replaces the whole content while the field is active.
        field.text = text;
        field.DeactivateInputField();
    }

    public static string Tree()
    {
        var sb = new StringBuilder();
        // Prefabs are assets, not part of the scene.
        foreach (var root in EngineHost.Roots.Where(r => r.name != "Prefabs")) Print(root.transform, 0, sb);
        return sb.ToString();
    }

    private static void Print(Transform t, int depth, StringBuilder sb)
    {
        var go = t.gameObject;
        // Each level indents by two spaces; inactive objects are marked but still listed, with
        // their children.
        sb.Append(new string(' ', depth * 2)).Append(go.name).Append(go.activeSelf ? "" : " (inactive)");
        var text = go.GetComponent<TextMeshProUGUI>();
        if (text != null && !string.IsNullOrEmpty(text.text)) sb.Append(" \"").Append(text.text).Append('"');
        var field = go.GetComponent<TMP_InputField>();
        if (field != null) sb.Append(" [").Append(field.text).Append(']');
        var toggle = go.GetComponent<Toggle>();
        if (toggle != null) sb.Append(toggle.isOn ? " [on]" : " [off]");
        var location = go.GetComponent<ArcGISLocationComponent>();
        var line = go.GetComponent<LineRenderer>();
        // Line objects also carry a location component, so a position is printed only for objects
        // without a line renderer: Y and X to five decimals, Z in whole metres.
        if (location != null && location.Position != null && line == null)
            sb.Append(FormattableString.Invariant($" @({location.Position.Y:F5}, {location.Position.X:F5}, {location.Position.Z:F0} m)"));
        var map = go.GetComponent<ArcGISMapComponent>();
        if (map != null && map.Basemap != null)
            sb.Append(" basemap:").Append(map.BasemapType).Append(map.MapElevation.ElevationSources[0].IsEnabled ? " elevation on" : " elevation off");
        if (line != null) sb.Append(" line:").Append(line.positionCount).Append(" points").Append(line.enabled ? "" : " (off)");
        sb.AppendLine();
        // Children are printed depth first, right after their parent.
        for (var i = 0; i < t.childCount; i++) Print(t.GetChild(i), depth + 1, sb);
    }
}
