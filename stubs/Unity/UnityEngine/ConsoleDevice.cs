// Stand-in for the screen, mouse and keyboard of a Unity player (not Unity's code): it reads one
// command a line and prints the visible screen after each one.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using RenderHeads.Media.AVProVideo;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace UnityStandIn
{
    /// <summary>
    /// Commands: screen · click PATH · type PATH TEXT · submit PATH · toggle PATH · slide PATH VALUE ·
    /// choose PATH INDEX · key NAME · scroll PATH DY · drag PATH DX DY · focus on|off · wait SECONDS · quit.
    /// PATH is a name as printed or a /-joined tail of its path; #N picks the N-th visible match.
    /// </summary>
    public sealed class ConsoleDevice
    {
        static ConsoleDevice current;
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        readonly TextWriter output;
        readonly PointerEventData pointer = new PointerEventData(null);
        List<GameObject> hovered = new List<GameObject>();
        string lastCommand;
        float waitUntil = -1;

        public ConsoleDevice(TextReader input, TextWriter output)
        {
            this.output = output;
            current = this;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true, Name = "device input" };
            reader.Start();
        }

        /// <summary>The folder browser's answer: the next input line, after printing its title.</summary>
        internal static string Prompt(string title)
        {
            current.output.WriteLine("? " + title);
            current.output.Flush();
            return current.lines.TryTake(out string line, Timeout.Infinite) ? line.Trim() : "";
        }

        /// <summary>Runs the next command if one is due; true when the screen should be printed.</summary>
        internal bool RunCommand()
        {
            if (waitUntil >= 0)
            {
                if (Engine.RealTime < waitUntil) return false;
                waitUntil = -1;
                return true;
            }
            if (!lines.TryTake(out string line))
            {
                if (lines.IsCompleted) Application.Quit();
                return false;
            }
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return false;
            lastCommand = line;
            try
            {
                return Execute(line);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
            {
                output.WriteLine("! cannot run '" + line + "': " + e.Message);
                return true;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return true;
            }
        }

        bool Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string verb = words[0], rest = line.Substring(verb.Length).Trim();
            switch (verb)
            {
                case "screen":
                    return true;
                case "wait":
                    waitUntil = Engine.RealTime + float.Parse(rest, CultureInfo.InvariantCulture);
                    return false;
                case "quit":
                    Application.Quit();
                    return true;
                case "key":
                    Input.Press(Enum.Parse<KeyCode>(rest, true));
                    return true;
                case "focus":
                    Engine.Broadcast("OnApplicationFocus", rest == "on");
                    return true;
                case "click":
                case "toggle":
                    WithTarget(rest, target => Click(target));
                    return true;
                case "type":
                    // Typing sets the whole text at once, so an input field raises onValueChanged
                    // one time, not once per character as typing in Unity would.
                    WithTarget(words[1], target => Type(target, line.Substring(line.IndexOf(words[1], verb.Length) + words[1].Length).TrimStart()));
                    return true;
                case "submit":
                    // onSubmit is invoked directly, with no focus and no interactable check,
                    // whereas in Unity a field reaches it only through Enter while it is focused.
                    WithTarget(rest, target => target.GetComponent<TMP_InputField>()?.onSubmit.Invoke(target.GetComponent<TMP_InputField>().text));
                    return true;
                case "slide":
                    WithTarget(string.Join(" ", words[1..^1]), target => Slide(target, float.Parse(words[^1], CultureInfo.InvariantCulture)));
                    return true;
                case "choose":
                    WithTarget(string.Join(" ", words[1..^1]), target => Choose(target, int.Parse(words[^1], CultureInfo.InvariantCulture)));
                    return true;
                case "scroll":
                    WithTarget(string.Join(" ", words[1..^1]), target => Scroll(target, float.Parse(words[^1], CultureInfo.InvariantCulture)));
                    return true;
                case "drag":
                    WithTarget(string.Join(" ", words[1..^2]), target => Drag(target, new Vector2(float.Parse(words[^2], CultureInfo.InvariantCulture), float.Parse(words[^1], CultureInfo.InvariantCulture))));
                    return true;
                default:
                    output.WriteLine("! unknown command '" + verb + "'");
                    return true;
            }
        }

        void WithTarget(string path, Action<GameObject> action)
        {
            GameObject target = Find(path);
            if (target == null) output.WriteLine("! no visible element '" + path + "'");
            else action(target);
        }

        static List<GameObject> Roots()
        {
            return Engine.SceneObjects().Where(go => go.GetComponent<Canvas>() != null && (go.transform.parent == null || go.transform.parent.GetComponentInParent<Canvas>() == null)).ToList();
        }

        static IEnumerable<GameObject> Visible(GameObject go)
        {
            if (!go.activeInHierarchy) yield break;
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
                foreach (GameObject g in Visible(child.gameObject)) yield return g;
        }

        internal static GameObject Find(string path)
        {
            int n = 1;
            int hash = path.LastIndexOf('#');
            if (hash > 0 && int.TryParse(path.Substring(hash + 1), out int index))
            {
                n = index;
                path = path.Substring(0, hash);
            }
            string[] tail = path.Split('/');
            return Roots().SelectMany(Visible).Where(go => EndsWith(go, tail)).Skip(n - 1).FirstOrDefault();
        }

        static bool EndsWith(GameObject go, string[] tail)
        {
            Transform t = go.transform;
            for (int i = tail.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != tail[i]) return false;
            return true;
        }

        static List<GameObject> Chain(GameObject go)
        {
            List<GameObject> chain = new List<GameObject>();
            for (Transform t = go.transform; t != null; t = t.parent) chain.Add(t.gameObject);
            return chain;
        }

        static IEnumerable<T> Handlers<T>(GameObject go) => go.components.OfType<T>().Where(c => c is Behaviour b && b.isActiveAndEnabled).ToList();

        static GameObject HandlerObject<T>(GameObject target) => Chain(target).FirstOrDefault(go => Handlers<T>(go).Any());

        static GameObject Bubble<T>(GameObject target, Action<T> send)
        {
            GameObject handler = HandlerObject<T>(target);
            if (handler != null) foreach (T h in Handlers<T>(handler)) send(h);
            return handler;
        }

        void MovePointer(GameObject target)
        {
            List<GameObject> chain = Chain(target);
            foreach (GameObject go in hovered.Where(g => g != null && !chain.Contains(g)))
                foreach (IPointerExitHandler h in Handlers<IPointerExitHandler>(go)) h.OnPointerExit(pointer);
            // Enter handlers run from the outermost newly hovered object down to the target,
            // whereas Unity's input module walks from the target up to the common parent.
            foreach (GameObject go in Enumerable.Reverse(chain).Where(g => !hovered.Contains(g)))
                foreach (IPointerEnterHandler h in Handlers<IPointerEnterHandler>(go)) h.OnPointerEnter(pointer);
            hovered = chain;
        }

        GameObject Press(GameObject target)
        {
            MovePointer(target);
            pointer.delta = Vector2.zero;
            return Bubble<IPointerDownHandler>(target, h => h.OnPointerDown(pointer)) ?? HandlerObject<IPointerClickHandler>(target);
        }

        void Release(GameObject pressed)
        {
            if (pressed != null && pressed.activeInHierarchy)
                foreach (IPointerUpHandler h in Handlers<IPointerUpHandler>(pressed)) h.OnPointerUp(pointer);
        }

        void Click(GameObject target)
        {
            GameObject pressed = Press(target);
            Release(pressed);
            GameObject clickHandler = HandlerObject<IPointerClickHandler>(target);
            if (clickHandler != null && clickHandler == pressed)
                foreach (IPointerClickHandler h in Handlers<IPointerClickHandler>(clickHandler)) h.OnPointerClick(pointer);
        }

        void Type(GameObject target, string text)
        {
            if (target.GetComponent<Selectable>() is Selectable s && !s.IsInteractable())
            {
                output.WriteLine("! '" + target.name + "' is not interactable");
                return;
            }
            if (target.GetComponent<TMP_InputField>() is TMP_InputField tmp) tmp.text = text;
            else if (target.GetComponent<InputField>() is InputField input) input.text = text;
            else output.WriteLine("! '" + target.name + "' is not an input field");
        }

        void Slide(GameObject target, float value)
        {
            Slider slider = target.GetComponent<Slider>();
            if (slider == null) { output.WriteLine("! '" + target.name + "' is not a slider"); return; }
            GameObject pressed = Press(target);
            // The value is written directly and once, so onValueChanged fires once, without the
            // drag or pointer position that a Unity slider uses to compute it.
            if (slider.IsInteractable()) slider.value = value;
            Release(pressed);
        }

        void Choose(GameObject target, int index)
        {
            TMP_Dropdown dropdown = target.GetComponent<TMP_Dropdown>();
            // The index goes straight into value, with no list opened and no item clicked, as
            // choosing in a Unity dropdown would need.
            if (dropdown == null) output.WriteLine("! '" + target.name + "' is not a dropdown");
            else if (dropdown.IsInteractable()) dropdown.value = index;
        }

        void Scroll(GameObject target, float dy)
        {
            MovePointer(target);
            pointer.scrollDelta = new Vector2(0, dy);
            Bubble<IScrollHandler>(target, h => h.OnScroll(pointer));
            pointer.scrollDelta = Vector2.zero;
        }

        void Drag(GameObject target, Vector2 delta)
        {
            GameObject pressed = Press(target);
            GameObject dragged = HandlerObject<IDragHandler>(target);
            if (dragged != null)
            {
                // Begin drag is sent at once, with no drag threshold and no
                // initialize-potential-drag event. The whole delta also reaches OnDrag in a single
                // call, where Unity spreads it over frames.
                foreach (IBeginDragHandler h in Handlers<IBeginDragHandler>(dragged)) h.OnBeginDrag(pointer);
                pointer.delta = delta;
                pointer.position += delta;
                foreach (IDragHandler h in Handlers<IDragHandler>(dragged)) h.OnDrag(pointer);
            }
            Release(pressed);
            if (dragged != null)
                foreach (IEndDragHandler h in Handlers<IEndDragHandler>(dragged)) h.OnEndDrag(pointer);
            pointer.delta = Vector2.zero;
        }

        /// <summary>One line per active element, indented by hierarchy: name, kind and value.</summary>
        internal void PrintScreen()
        {
            StringBuilder text = new StringBuilder();
            text.Append("== ").Append(lastCommand).Append(" ==\n");
            GameObject selected = EventSystem.current?.currentSelectedGameObject;
            foreach (GameObject root in Roots()) Describe(root, 0, selected, text);
            output.Write(text.Append('\n').ToString());
            output.Flush();
        }

        static void Describe(GameObject go, int depth, GameObject selected, StringBuilder text)
        {
            if (!go.activeInHierarchy) return;
            text.Append(' ', depth * 2).Append(go.name).Append(' ').Append(Kind(go)).Append(go == selected ? " selected\n" : "\n");
            foreach (Transform child in go.transform.children.ToList()) Describe(child.gameObject, depth + 1, selected, text);
        }

        static string F(double v) => v.ToString("0.00", CultureInfo.InvariantCulture);

        static string Size(GameObject go)
        {
            Rect r = ((RectTransform)go.transform).rect;
            Vector2 p = ((RectTransform)go.transform).anchoredPosition;
            string size = Math.Round(r.width) + "x" + Math.Round(r.height);
            return p == Vector2.zero ? size : size + " @" + Math.Round(p.x) + "," + Math.Round(p.y);
        }

        /// <summary>The size a LayoutElement asks for: with no layout pass, it is shown beside the rect.</summary>
        static string Preferred(GameObject go)
        {
            LayoutElement layout = go.GetComponent<LayoutElement>();
            return layout == null || layout.preferredWidth < 0 ? "" : " preferred " + Math.Round(layout.preferredWidth) + "x" + Math.Round(layout.preferredHeight);
        }

        static string Player(MediaPlayer player)
        {
            if (player == null) return "no player";
            if (!player.VideoOpened) return player.name + " closed";
            return player.name + " " + Path.GetFileName(player.m_VideoPath) + " " + F(player.GetCurrentTimeMs() / 1000) + "/" + F(player.GetDurationMs() / 1000) + "s " + (player.IsPlaying() ? "playing" : "paused");
        }

        static string Kind(GameObject go)
        {
            string disabled = go.GetComponent<Selectable>() is Selectable s && !s.IsInteractable() ? " disabled" : "";
            if (go.GetComponent<Button>() is Button button) return "[button" + disabled + (button.image?.sprite != null ? " " + button.image.sprite.name : "") + Preferred(go) + "]";
            if (go.GetComponent<Toggle>() is Toggle toggle) return "[toggle " + (toggle.isOn ? "on" : "off") + disabled + "]";
            if (go.GetComponent<Slider>() is Slider slider) return "[slider " + F(slider.value) + disabled + "]";
            if (go.GetComponent<TMP_InputField>() is TMP_InputField tmpInput) return "[input" + disabled + "] " + tmpInput.text;
            if (go.GetComponent<InputField>() is InputField input) return "[input" + disabled + "] " + input.text;
            if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown)
                return "[dropdown" + disabled + "] " + (dropdown.options.Count > dropdown.value ? dropdown.options[dropdown.value].text : "") + " {" + string.Join(", ", dropdown.options.Select(o => o.text)) + "}";
            if (go.GetComponent<ScrollRect>() is ScrollRect scroll) return "[scroll " + F(scroll.horizontalNormalizedPosition) + "," + F(scroll.verticalNormalizedPosition) + "]";
            if (go.GetComponent<DisplayUGUI>() is DisplayUGUI display)
                return "[video " + Size(go) + " " + Player(display.CurrentMediaPlayer) + (display.uvRect.width != 1 ? " uv " + F(display.uvRect.width) : "") + "]";
            if (go.GetComponent<VideoPlayer>() is VideoPlayer video)
                return "[video " + Path.GetFileName(video.url) + " " + F(video.time) + "/" + F(video.length) + "s " + (video.isPlaying ? "playing" : "paused") + "]";
            if (go.GetComponent<TMP_Text>() is TMP_Text tmp) return "[label] " + tmp.text.Replace("\n", "\\n");
            if (go.GetComponent<Text>() is Text label) return "[label] " + label.text.Replace("\n", "\\n");
            if (go.GetComponent<RawImage>() is RawImage raw) return "[rawimage " + Size(go) + View(raw) + "]";
            if (go.GetComponent<Image>() is Image image) return "[image " + Size(go) + " " + image.color + (image.sprite != null ? " " + image.sprite.name : "") + "]";
            return "[panel " + Size(go) + "]";
        }

        /// <summary>What a camera rendering into this texture shows: its rotation and the players on the meshes in its layers.</summary>
        static string View(RawImage raw)
        {
            string uv = raw.uvRect.width != 1 ? " uv " + F(raw.uvRect.width) : "";
            Camera camera = raw.texture == null ? null : Engine.SceneObjects().Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.targetTexture == raw.texture);
            if (camera == null) return uv;
            Vector3 e = camera.transform.eulerAngles;
            string players = string.Join(" ", Engine.SceneObjects().Where(g => (camera.cullingMask & (1 << g.layer)) != 0)
                .Select(g => g.GetComponent<ApplyToMesh>()).Where(m => m != null).Select(m => Player(m.Player)));
            return " camera " + F(e.x) + "," + F(e.y) + uv + " " + players;
        }
    }
}
