// Stand-in for Unity: the renderer's stand-in (the visible UI as text) and host pointer clicks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIText = UnityEngine.UI.Text;

namespace UnityEngine.StandIn
{
    public static class ScreenDump
    {
        static readonly Regex RichTag = new Regex(@"</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);
        static readonly Regex Spaces = new Regex(@"\s+");
        static GameObject hovered;

        // Each active canvas by sorting order with its visible texts (the selected control's label
        // marked "> "), then the fader's black level and the GUI.Box texts of the last OnGUI.
        public static string Text()
        {
            var sb = new StringBuilder();
            EventSystem eventSystem = EventSystem.current;
            GameObject selected = eventSystem != null ? eventSystem.currentSelectedGameObject : null;
            HashSet<Graphic> hidden = HiddenGraphics();

            foreach (Canvas canvas in RootCanvases())
            {
                List<UIText> texts = VisibleTexts(canvas, hidden);
                if (texts.Count == 0) continue;
                sb.Append("== canvas ").Append(canvas.name).Append(" (order ").Append(canvas.sortingOrder).Append(") ==\n");
                UIText mark = selected != null ? SelectedLabel(texts, selected) : null;
                foreach (UIText text in texts)
                {
                    AppendBlock(sb, text == mark ? "> " : "  ", Clean(text.text));
                }
            }

            float black = FaderLevel();
            if (black > 0f)
            {
                sb.Append("[black ").Append(black.ToString("0.00", CultureInfo.InvariantCulture)).Append("]\n");
            }

            if (GUI.boxFrame == Time.frameCount || GUI.boxFrame == Time.frameCount - 1)
            {
                foreach (string box in GUI.boxes) AppendBlock(sb, "[box] ", box);
            }
            return sb.ToString();
        }

        // Pointer click on the visible control whose label reads `label`: enter, press (selects),
        // click (Button.onClick, Toggle flip, IPointerClickHandler). False when none is reachable.
        public static bool Click(string label)
        {
            GameObject target = FindTarget(label);
            if (target == null) return false;

            EventSystem eventSystem = EventSystem.current;
            var data = new PointerEventData(eventSystem);
            Hover(target, data);

            // Pressing something other than the selection clears it first, as Unity's module does.
            if (eventSystem != null && UIEvents.Handler<ISelectHandler>(target) != eventSystem.currentSelectedGameObject)
            {
                eventSystem.SetSelectedGameObject(null, data);
            }
            // Unity's input module sends a pointer-up on release before the click, and fills the
            // event data's position, press object and click count. Here the click follows the
            // press at once, with no pointer-up, and none of those fields are set.
            UIEvents.ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            UIEvents.ExecuteHierarchy<IPointerClickHandler>(target, h => h.OnPointerClick(data));
            return true;
        }

        static List<Canvas> RootCanvases()
        {
            return Object.FindObjectsByType<Canvas>(FindObjectsSortMode.None)
                .Where(c => c != null && c.isActiveAndEnabled && UIRect.IsRootCanvas(c))
                .OrderBy(c => c.sortingOrder)
                .ToList();
        }

        /// <summary>
        /// In Unity an off Toggle fades its graphic through the CanvasRenderer alpha, which
        /// Graphic.color does not show. So the graphics of off toggles are gathered here and
        /// treated as invisible.
        /// </summary>
        static HashSet<Graphic> HiddenGraphics()
        {
            var hidden = new HashSet<Graphic>();
            foreach (Toggle toggle in Object.FindObjectsByType<Toggle>(FindObjectsSortMode.None))
            {
                if (!toggle.isOn && toggle.graphic != null) hidden.Add(toggle.graphic);
            }
            return hidden;
        }

        static List<UIText> VisibleTexts(Canvas canvas, HashSet<Graphic> hidden)
        {
            var texts = new List<UIText>();
            Collect(canvas.transform, 1f, hidden, texts);
            return texts;
        }

        static void Collect(Transform t, float alpha, HashSet<Graphic> hidden, List<UIText> texts)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy) return;
            Canvas nested = go.GetComponent<Canvas>();
            if (nested != null && !nested.enabled) return;
            // Each enabled CanvasGroup on the path multiplies in. Unity stops that product at a
            // group set to ignore parent groups, which is not checked here.
            foreach (CanvasGroup group in go.GetComponents<CanvasGroup>())
            {
                if (group.enabled) alpha *= group.alpha;
            }
            UIText text = go.GetComponent<UIText>();
            if (text != null && text.enabled && !string.IsNullOrWhiteSpace(text.text) && !hidden.Contains(text) &&
                text.color.a * alpha > 0.02f)
            {
                texts.Add(text);
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Collect(t.GetChild(i), alpha, hidden, texts);
            }
        }

        // The control a text labels: the nearest ancestor holding a Selectable (direct), else the
        // only Selectable in its parent's subtree (a row whose label sits beside the control).
        static GameObject Owner(GameObject go, out bool direct)
        {
            direct = true;
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<Selectable>() != null) return t.gameObject;
            }
            direct = false;
            Transform parent = go.transform.parent;
            if (parent == null) return null;
            Selectable[] inRow = parent.GetComponentsInChildren<Selectable>(false);
            return inRow.Length == 1 ? inRow[0].gameObject : null;
        }

        static UIText SelectedLabel(List<UIText> texts, GameObject selected)
        {
            bool selectable = selected.GetComponent<Selectable>() != null;
            UIText best = null;
            int bestRank = int.MaxValue;
            foreach (UIText text in texts)
            {
                bool direct;
                bool owned = selectable
                    ? Owner(text.gameObject, out direct) == selected
                    : (direct = Chain(text.gameObject).Contains(selected));
                if (!owned) continue;
                // Prefer labels on the control itself, then words over glyphs like ">".
                int rank = (direct ? 0 : 2) + (Clean(text.text).Any(char.IsLetterOrDigit) ? 0 : 1);
                if (rank < bestRank)
                {
                    best = text;
                    bestRank = rank;
                }
            }
            return best;
        }

        // The fader: a root canvas whose only graphic is a full-screen black Image.
        static float FaderLevel()
        {
            float level = 0f;
            foreach (Canvas canvas in RootCanvases())
            {
                Graphic[] graphics = canvas.GetComponentsInChildren<Graphic>(false).Where(g => g.enabled).ToArray();
                if (graphics.Length != 1 || !(graphics[0] is Image image)) continue;
                Color c = image.color;
                if (c.r > 0.05f || c.g > 0.05f || c.b > 0.05f || !CoversScreen(image)) continue;
                level = Math.Max(level, c.a * GroupAlpha(image.transform));
            }
            return level;
        }

        /// <summary>
        /// Unity's GraphicRaycaster hit-tests graphics under the pointer's screen position. Here
        /// the target is chosen by its label text instead, searching canvases from the highest
        /// sortingOrder down. Canvases below the highest clickable one that holds a full-screen,
        /// raycast-blocking graphic are skipped.
        /// </summary>
        static GameObject FindTarget(string label)
        {
            string wanted = Spaces.Replace((label ?? "").Trim(), " ");
            HashSet<Graphic> hidden = HiddenGraphics();
            List<Canvas> canvases = RootCanvases();
            int blockedBelow = int.MinValue;
            foreach (Canvas canvas in canvases)
            {
                if (Clickable(canvas) && HasScreenBlocker(canvas)) blockedBelow = Math.Max(blockedBelow, canvas.sortingOrder);
            }

            // Topmost canvas first, as a mouse would hit it.
            for (int i = canvases.Count - 1; i >= 0; i--)
            {
                Canvas canvas = canvases[i];
                if (!Clickable(canvas) || canvas.sortingOrder < blockedBelow) continue;
                foreach (UIText text in VisibleTexts(canvas, hidden))
                {
                    if (!string.Equals(Spaces.Replace(Clean(text.text).Trim(), " "), wanted, StringComparison.OrdinalIgnoreCase)) continue;
                    GameObject target = Target(text.gameObject);
                    if (target != null && BlocksRaycasts(target.transform)) return target;
                }
            }
            return null;
        }

        // The nearest ancestor that takes clicks or is a control; else the control of the text's row.
        static GameObject Target(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<Selectable>() != null || UIEvents.Handler<IPointerClickHandler>(t.gameObject) == t.gameObject)
                {
                    return t.gameObject;
                }
            }
            return Owner(go, out _);
        }

        static bool Clickable(Canvas canvas)
        {
            GraphicRaycaster raycaster = canvas.GetComponent<GraphicRaycaster>();
            return raycaster != null && raycaster.enabled;
        }

        static bool HasScreenBlocker(Canvas canvas)
        {
            foreach (Graphic graphic in canvas.GetComponentsInChildren<Graphic>(false))
            {
                if (graphic.enabled && graphic.raycastTarget && BlocksRaycasts(graphic.transform) && CoversScreen(graphic))
                {
                    return true;
                }
            }
            return false;
        }

        static bool CoversScreen(Graphic graphic)
        {
            Canvas canvas = graphic.GetComponentInParent<Canvas>();
            Vector2 screen = canvas != null ? UIRect.ScreenSize(canvas) : new Vector2(Screen.width, Screen.height);
            Vector2 size = UIRect.Size(graphic.transform);
            return size.x >= screen.x - 1f && size.y >= screen.y - 1f;
        }

        static bool BlocksRaycasts(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.blocksRaycasts) return false;
                }
            }
            return true;
        }

        static float GroupAlpha(Transform t)
        {
            float alpha = 1f;
            for (; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
                {
                    if (group.enabled) alpha *= group.alpha;
                }
            }
            return alpha;
        }

        // Exit for the old pointer chain, enter for the new one (objects in both get neither).
        static void Hover(GameObject target, PointerEventData data)
        {
            List<GameObject> oldChain = Chain(hovered);
            List<GameObject> newChain = Chain(target);
            foreach (GameObject go in oldChain)
            {
                if (!newChain.Contains(go)) UIEvents.Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
            }
            foreach (GameObject go in newChain)
            {
                if (!oldChain.Contains(go)) UIEvents.Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
            }
            hovered = target;
        }

        static List<GameObject> Chain(GameObject go)
        {
            var chain = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            return chain;
        }

        static string Clean(string text) => RichTag.Replace(text ?? "", "");

        static void AppendBlock(StringBuilder sb, string prefix, string text)
        {
            string[] lines = text.Replace("\r", "").Trim('\n').Split('\n');
            sb.Append(prefix).Append(lines[0]).Append('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                sb.Append(new string(' ', prefix.Length + 2)).Append(lines[i]).Append('\n');
            }
        }
    }
}
