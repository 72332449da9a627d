// Start program: the typed commands (click, tap, drag, key, wait, show, quit), each followed by 2 s of play.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Turns one typed line into simulated input on the running game and returns a text report, which
/// is also written to the console. Run splits the line on whitespace and acts on the first word.
/// Click finds a visible button by a slash-separated name path. Tap and drag press on board squares
/// through Input.SetMouse while stepping Player frames. Show lists texts, clickable buttons and the
/// board. Every non-empty line that does not set QuitTyped is followed by two seconds of
/// Player.Run, so its effects play out before the next line is read.
/// </summary>
public static class Commands
{
    public static bool QuitTyped;
    /// <summary>
    /// Frames the pointer stays down at each point: a tap runs 6 held frames plus 1 release frame,
    /// and a drag runs 6 + 6 + 1 = 13.
    /// </summary>
    const int HoldFrames = 6;

    public static string Run(string line)
    {
        StringBuilder sb = new StringBuilder();
        // A null separator array splits on any whitespace, and empty entries are dropped, so "
        // tap   3 4 " gives tap, 3, 4.
        string[] a = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return "";
        try {
            switch (a[0]) {
                case "click": Click(string.Join(" ", a.Skip(1)), sb); break;
                // A missing row or column throws IndexOutOfRangeException and a non-number makes
                // int.Parse throw FormatException; both land in the catch below.
                case "tap": Tap(Square(a[1], a[2], sb), null); break;
                case "drag": Drag(Square(a[1], a[2], sb), Square(a[3], a[4], sb)); break;
                // Key names match KeyCode case-insensitively; an unknown name makes Enum.Parse
                // throw ArgumentException.
                case "key": Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true)); break;
                // The invariant culture makes "1.5" mean one and a half seconds; this time comes
                // on top of the 2 s every command gets.
                case "wait": Player.Run(float.Parse(a[1], CultureInfo.InvariantCulture)); break;
                case "show": Show(sb); break;
                case "quit": QuitTyped = true; break;
                default: sb.AppendLine("unknown command: " + a[0]); break;
            }
        } catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is OverflowException) {
            sb.AppendLine("bad command: " + line.Trim());
        }
        string output = sb.ToString();
        Console.Write(output);
        // After quit no time is played, so Main's loop can stop at once.
        if (!QuitTyped) Player.Run(2);
        return output;
    }


    // ---------------------------------------------------------------- finding objects
    static List<Transform> Active()
    {
        return UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.activeInHierarchy).ToList();
    }

    static bool PathIs(Transform t, string[] parts)
    {
        // Compares from the last part upward through the parents, so "objWindowPlay/play_bnt_play"
        // matches any play_bnt_play whose parent is objWindowPlay, whatever lies above; running
        // out of parents is a mismatch.
        for (int i = parts.Length - 1; i >= 0; i--, t = t.parent) {
            if (t == null || t.name != parts[i]) return false;
        }
        return true;
    }

    static Component ButtonOf(Transform t)
    {
        // A uGUI Button on the object or a descendant wins only while active and enabled;
        // otherwise a GUIButton counts if its object is active.
        Button b = t.GetComponent<Button>() ?? t.GetComponentInChildren<Button>();
        if (b != null && b.isActiveAndEnabled) return b;
        GUIButton g = t.GetComponent<GUIButton>() ?? t.GetComponentInChildren<GUIButton>();
        return g != null && g.gameObject.activeInHierarchy ? g : null;
    }

    static void Click(string target, StringBuilder sb)
    {
        string[] parts = target.Split('/');
        // Each active transform whose path ends with the parts is tried, and the first that yields
        // a usable button is clicked.
        Component button = Active().Where(t => PathIs(t, parts)).Select(ButtonOf).FirstOrDefault(b => b != null);
        if (button == null) {
            sb.AppendLine("no such button: " + target);
            return;
        }
        // A map button is pointed at on screen, through the map camera (UI is in screen units).
        Vector3 at = button.transform.position;
        MapCamera mc = button is GUIButton ? UnityEngine.Object.FindObjectOfType<MapCamera>() : null;
        // Offset from the map camera scaled to pixels: with orthographicSize 5 and a screen 1280
        // high that is 128 per unit, so 2 units above the camera becomes y 256.
        if (mc != null && mc.Camera != null) at = (at - mc.transform.position) * (Screen.height / 2f / mc.Camera.orthographicSize);
        Input.SetMouse(at, false);
        Player.Frame();
        if (button is Button) {
            ((Button)button).OnPointerClick(new PointerEventData(EventSystem.current));
        } else {
            // A GUIButton gets press, release and click messages in that order, all within one
            // frame.
            button.gameObject.SendMessage("OnMouseDown");
            button.gameObject.SendMessage("OnMouseUp");
            button.gameObject.SendMessage("OnMouseUpAsButton");
        }
    }

    // ---------------------------------------------------------------- the board
    static Square Square(string row, string col, StringBuilder sb)
    {
        Square s = GamePlay.Instance != null && Map.Instance != null ? Map.Instance.GetSquare(int.Parse(row), int.Parse(col)) : null;
        // Squares of type none are gaps in the board and are refused like missing ones.
        if (s != null && s.squareType != SquareType.none) return s;
        sb.AppendLine("no such square: " + row + " " + col);
        return null;
    }

    // Press on a square (board positions are screen positions), hold, optionally move to another, release.
    static void Tap(Square from, Square to)
    {
        if (from == null) return;
        Input.SetMouse(from.Position, true);
        for (int i = 0; i < HoldFrames; i++) Player.Frame();
        Vector3 end = to != null ? to.Position : from.Position;
        if (to != null) {
            Input.SetMouse(end, true);
            for (int i = 0; i < HoldFrames; i++) Player.Frame();
        }
        Input.SetMouse(end, false);
        Player.Frame();
    }

    static void Drag(Square from, Square to)
    {
        // A missing target means no press at all; a missing start is handled inside Tap.
        if (to != null) Tap(from, to);
    }

    static char Letter(Square s)
    {
        if (s == null || s.squareType == SquareType.none) return ' ';
        if (s.squareType == SquareType.frozen) return '*';
        Item item = s.GetItem();
        if (item == null) return '.';
        return "roygbvCLB"[(int)item.itemType];
    }

    // ---------------------------------------------------------------- show
    static string PathOf(Transform t)
    {
        return t.parent != null ? t.parent.name + "/" + t.name : t.name;
    }

    // World-space texts and map buttons count only inside the view of a map camera.
    static bool InView(Transform t)
    {
        MapCamera mc = UnityEngine.Object.FindObjectOfType<MapCamera>();
        if (mc == null || mc.Camera == null) return true;
        Vector3 d = t.position - mc.transform.position;
        float h = mc.Camera.orthographicSize;
        // With size 5 on a 720 by 1280 screen the view spans ±5 vertically and ±2.8125
        // horizontally around the camera.
        return Math.Abs(d.y) <= h && Math.Abs(d.x) <= h * Screen.width / Screen.height;
    }

    static void Show(StringBuilder sb)
    {
        sb.AppendLine("scene: " + SceneManager.GetActiveScene().name);
        List<Transform> active = Active();
        foreach (Transform t in active) {
            // Screen-space texts always count; world-space TextMeshPro counts only inside the map
            // camera's view.
            string text = t.GetComponent<Text>() != null ? t.GetComponent<Text>().text
                : t.GetComponent<TextMeshProUGUI>() != null ? t.GetComponent<TextMeshProUGUI>().text
                : t.GetComponent<TextMeshPro>() != null && InView(t) ? t.GetComponent<TextMeshPro>().text : null;
            if (string.IsNullOrEmpty(text)) continue;
            // A text with a sibling named item, as in the mission prefabs, gets that image's
            // sprite name appended.
            Transform icon = t.parent != null && t.name != "item" ? t.parent.Find("item") : null;
            Image image = icon != null ? icon.GetComponent<Image>() : null;
            string what = image != null && image.sprite != null ? " [" + image.sprite.name + "]" : "";
            sb.AppendLine("text " + PathOf(t) + ": " + text.Replace("\n", " | ") + what);
        }
        List<string> buttons = new List<string>();
        foreach (Transform t in active) {
            Button b = t.GetComponent<Button>();
            // uGUI buttons are listed by bare name; GUIButtons use the parent/name form that click
            // accepts, such as level03/btn.
            if (b != null && b.enabled && b.interactable) buttons.Add(t.name);
            if (t.GetComponent<GUIButton>() != null && InView(t)) buttons.Add(PathOf(t));
        }
        sb.AppendLine("buttons: " + string.Join(", ", buttons));
        Map map = Map.Instance;
        if (SceneManager.GetActiveScene().name == "Game" && map != null && map.maxRow > 0) {
            sb.AppendLine("board:");
            // Rows print from the highest index down, so row 0 is the last line, and each line
            // starts at column 0.
            for (int row = map.maxRow - 1; row >= 0; row--) {
                char[] cells = new char[map.maxCol];
                for (int col = 0; col < map.maxCol; col++) cells[col] = Letter(map.GetSquare(row, col));
                sb.AppendLine(new string(cells));
            }
        }
    }
}
