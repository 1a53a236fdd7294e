using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

// The typed commands: each line feeds input, runs frames or looks at the screen, and returns what to
// print. Frames run only when a command says so (wait, frames, goto).
public static class Commands
{
    // How far from a goto target the player stops, in metres.
    const float StandOff = 1.5f;

    // FirstPersonController keeps its pitch to itself and re-applies it every frame.
    static readonly FieldInfo PitchField = typeof(FirstPersonController).GetField("pitch", BindingFlags.Instance | BindingFlags.NonPublic);

    public static string Run(string line)
    {
        line = (line ?? "").Trim();
        if (line.Length == 0 || line.StartsWith("#")) return "";
        int space = line.IndexOf(' ');
        string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (verb)
            {
                case "wait":
                    Engine.Run(Number(rest));
                    return "";
                case "frames":
                    for (int i = 0, n = int.Parse(rest, CultureInfo.InvariantCulture); i < n && !Engine.QuitRequested; i++) Engine.Step();
                    return "";
                case "press":
                    InputFeed.Press(rest);
                    return "";
                case "hold":
                    InputFeed.Hold(rest);
                    return "";
                case "release":
                    InputFeed.Release(rest);
                    return "";
                case "mouse":
                    if (words.Length != 2) return "usage: mouse <dx> <dy>";
                    InputFeed.MoveMouse(Number(words[0]), Number(words[1]));
                    return "";
                case "scroll":
                    InputFeed.Scroll(Number(rest));
                    return "";
                case "click":
                    return ScreenDump.Click(rest) ? "" : "Nothing on screen to click reads '" + rest + "'.";
                case "goto":
                    return GoTo(rest);
                case "screen":
                    return ScreenDump.Text();
                case "quit":
                    Application.Quit();
                    return "";
                default:
                    return "Unknown command '" + verb + "'. Commands: wait, frames, press, hold, release, mouse, scroll, "
                        + "click, goto, screen, quit.";
            }
        }
        catch (FormatException)
        {
            return "Not a number in '" + line + "'.";
        }
        catch (ArgumentException e)
        {
            return e.Message;
        }
    }

    static float Number(string text) => float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);

    // Stands the player on the floor StandOff metres short of the object, on the side they came from,
    // looking at its middle; then runs one frame so the aim and the HUD catch up.
    static string GoTo(string name)
    {
        Transform target = Find(name);
        if (target == null) return "No active object named '" + name + "'.";
        FirstPersonController player = UnityEngine.Object.FindFirstObjectByType<FirstPersonController>();
        if (player == null) return "No player in this scene.";

        Vector3 aim = Middle(target);
        Vector3 away = player.transform.position - aim;
        // Standing on it already: step back from it instead.
        if (new Vector2(away.x, away.z).sqrMagnitude < 1e-4f) away = -player.transform.forward;
        away.y = 0f;
        away = away.normalized;
        Vector3 spot = new Vector3(aim.x, 0f, aim.z) + away * StandOff;

        // As GameFlow.TeleportPlayer: the controller is off while the transform jumps.
        CharacterController controller = player.GetComponent<CharacterController>();
        controller.enabled = false;
        player.transform.SetPositionAndRotation(spot, Quaternion.Euler(0f, Mathf.Atan2(-away.x, -away.z) * Mathf.Rad2Deg, 0f));
        controller.enabled = true;

        if (player.cameraRoot != null)
        {
            Vector3 look = aim - player.cameraRoot.position;
            float pitch = -Mathf.Atan2(look.y, new Vector2(look.x, look.z).magnitude) * Mathf.Rad2Deg;
            player.cameraRoot.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            PitchField?.SetValue(player, pitch);
        }
        Engine.Step();
        return "";
    }

    // Exact name first, then ignoring case; active objects only, as the player can only walk to those.
    static Transform Find(string name)
    {
        Transform loose = null;
        foreach (Transform t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
        {
            if (t.name == name) return t;
            if (loose == null && string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase)) loose = t;
        }
        return loose;
    }

    // The middle of what can be aimed at: solid colliders, else renderers, else the position.
    static Vector3 Middle(Transform target)
    {
        bool any = false;
        Bounds bounds = new Bounds(target.position, Vector3.zero);
        foreach (Collider c in target.GetComponentsInChildren<Collider>())
        {
            if (!c.enabled || c.isTrigger) continue;
            if (any) bounds.Encapsulate(c.bounds);
            else bounds = c.bounds;
            any = true;
        }
        if (!any)
        {
            foreach (Renderer r in target.GetComponentsInChildren<Renderer>())
            {
                if (any) bounds.Encapsulate(r.bounds);
                else bounds = r.bounds;
                any = true;
            }
        }
        return bounds.center;
    }
}
