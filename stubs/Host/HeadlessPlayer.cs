// The headless player: does Unity's part and nothing of the game's. It starts the engine stand-in as Unity's player
// does (BeforeSceneLoad methods, scene "Splash" at build index 0, frames), and takes the typed commands a person or a
// test gives: tap, drag, key, wait, camera, show, quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public class HeadlessPlayer
    {
        // Frames of 1/30 s, so a run is the same on every machine.
        public const float FrameTime = 1f / 30f;

        readonly string dataDirectory;
        readonly int seed;
        readonly bool debugBuild;
        bool quit;

        public HeadlessPlayer(string dataDirectory, int seed = 0, bool debugBuild = false)
        {
            this.dataDirectory = Path.GetFullPath(dataDirectory);
            this.seed = seed;
            this.debugBuild = debugBuild;
        }

        // Where progress is saved when no --data is given.
        public static string DefaultDataDirectory
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "HeadlessPlayer"); }
        }

        // Application.Quit or the quit command.
        public bool HasQuit
        {
            get { return quit || EngineHost.QuitRequested; }
        }

        public void Start()
        {
            EngineHost.Reset();
            Directory.CreateDirectory(dataDirectory);
            Application.persistentDataPath = dataDirectory;
            Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
            Debug.isDebugBuild = debugBuild;
            UnityEngine.Random.InitState(seed);

            var data = new SceneData(Path.Combine(Application.dataPath, "Game.json"), typeof(Game).Assembly);
            Application.version = data.Version;
            EngineHost.BuildScene(data.BuildAssets);
            EngineHost.RunBeforeSceneLoad(typeof(Game).Assembly);
            EngineHost.BuildScenes.Clear();
            EngineHost.BuildScenes.AddRange(data.SceneNames);
            EngineHost.SceneBuilder = data.BuildScene;
            SceneManager.LoadScene(0);
            RunFrames(1);
        }

        // Runs one command line; returns what it prints (null for nothing).
        public string Run(string command)
        {
            var words = command.Trim().Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return null;
            }
            var argument = words.Length > 1 ? words[1].Trim() : "";
            switch (words[0])
            {
                case "tap":
                    return Tap(argument);
                case "drag":
                    return Drag(argument.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(ParsePoint).ToArray());
                case "key":
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), argument, true));
                    RunFrames(1);
                    return null;
                case "wait":
                    RunFrames(Math.Max(1, (int)Math.Round(float.Parse(argument, CultureInfo.InvariantCulture) / FrameTime)));
                    return null;
                case "camera":
                    WebCamTexture.FramePath = Path.GetFullPath(argument);
                    return null;
                case "show":
                    return Show();
                case "quit":
                    quit = true;
                    return null;
            }
            return "unknown command: " + command.Trim();
        }

        // Runs each line until one quits; returns all that was printed.
        public string RunScript(IEnumerable<string> lines)
        {
            var output = new StringBuilder();
            foreach (var line in lines)
            {
                if (HasQuit)
                {
                    break;
                }
                var printed = Run(line);
                if (printed != null)
                {
                    output.AppendLine(printed);
                }
            }
            return output.ToString();
        }

        public void RunFrames(int count)
        {
            for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
            {
                EngineHost.RunFrame(FrameTime);
            }
        }

        // ---- input

        // Pointer down, up and click on the active object at the path, as the event system sends them.
        public string Tap(string path)
        {
            var target = FindActive(path);
            if (target == null)
            {
                return "no active object at " + path;
            }
            var eventData = NewPointer(ScreenPoint(target.transform.position));
            eventData.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = eventData.position };
            eventData.pointerPressRaycast = eventData.pointerCurrentRaycast;
            ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerClickHandler);
            RunFrames(1);
            return null;
        }

        // A touch that goes down at the first world point, moves through the others, one a frame, and lifts.
        public string Drag(Vector2[] points)
        {
            if (points.Length == 0)
            {
                return "drag needs points";
            }
            var eventData = NewPointer(ScreenPoint(points[0]));
            var target = Raycast(eventData);
            if (target == null)
            {
                return "nothing to touch at " + points[0];
            }
            eventData.pointerPressRaycast = eventData.pointerCurrentRaycast;
            // Down, drag and up all go to the handlers from the object first touched, as the event system keeps them.
            ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.initializePotentialDrag);
            ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.beginDragHandler);
            RunFrames(1);
            foreach (var point in points.Skip(1))
            {
                eventData.position = ScreenPoint(point);
                Raycast(eventData);
                ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.dragHandler);
                RunFrames(1);
            }
            ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(target, eventData, ExecuteEvents.endDragHandler);
            RunFrames(1);
            return null;
        }

        static PointerEventData NewPointer(Vector2 screenPosition)
        {
            return new PointerEventData(EventSystem.current) { pointerId = 0, position = screenPosition };
        }

        // The front object under the pointer, as the event system finds it; kept as the current raycast.
        static GameObject Raycast(PointerEventData eventData)
        {
            var results = EventSystem.current.RaycastAll(eventData.position);
            eventData.pointerCurrentRaycast = results.Count > 0 ? results[0] : new RaycastResult { screenPosition = eventData.position };
            return results.Count > 0 ? results[0].gameObject : null;
        }

        static Vector2 ScreenPoint(Vector3 world)
        {
            return Camera.main != null ? (Vector2)Camera.main.WorldToScreenPoint(world) : Vector2.zero;
        }

        static Vector2 ParsePoint(string text)
        {
            var parts = text.Split(',');
            return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
        }

        // ---- the screen as text

        // The menu stack, then each visible text and button of the key menu and of the shared elements (all of the
        // scene before the menus exist), and during a round the drops, score and time.
        public string Show()
        {
            var output = new StringBuilder();
            var controller = MenuController.Shared;
            var scope = new List<GameObject>();
            if (controller != null && controller.KeyMenu != null)
            {
                output.AppendLine("menus: " + string.Join(" > ", MenuStack(controller)));
                scope.Add(controller.KeyMenu.gameObject);
                scope.Add(controller.gameObject);
            }
            else
            {
                scope.AddRange(Roots());
            }
            var texts = new List<string>();
            var buttons = new List<string>();
            foreach (var top in scope)
            {
                Visit(top.transform, top == scope[0] || controller == null, texts, buttons);
            }
            foreach (var text in texts)
            {
                output.AppendLine(text);
            }
            foreach (var button in buttons)
            {
                output.AppendLine("button " + button);
            }
            var play = Play.Shared;
            if (play != null && play.State == Play.States.Running)
            {
                // The score as Play keeps it (the counter's text runs behind it while it animates).
                var score = typeof(Play).GetField("score", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(play);
                output.AppendLine(string.Format(CultureInfo.InvariantCulture, "score {0} time {1:0.0}", score, play.PlayTimeRemaining));
                for (int i = 0; i < play.DropCount; i++)
                {
                    var drop = play.GetDrop(i);
                    var position = drop.transform.position;
                    output.AppendLine(string.Format(CultureInfo.InvariantCulture, "drop {0} {1:0.00},{2:0.00}", drop.name, position.x, position.y));
                }
            }
            return output.ToString().TrimEnd();
        }

        // The controller's own stack, bottom first (Unity's inspector shows it; there is no getter).
        static IEnumerable<string> MenuStack(MenuController controller)
        {
            var stack = (List<Menu>)typeof(MenuController).GetField("stack", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller);
            return stack.Select(x => x.name);
        }

        // Texts and buttons under an object; the shared elements leave out the menus, which show only when key.
        static void Visit(Transform transform, bool withMenus, List<string> texts, List<string> buttons)
        {
            if (!transform.gameObject.activeInHierarchy || (!withMenus && transform.GetComponent<Menu>() != null))
            {
                return;
            }
            var path = PathOf(transform);
            foreach (var text in transform.GetComponents<TMP_Text>())
            {
                if (text.enabled && !string.IsNullOrEmpty(text.text))
                {
                    texts.Add(path + ": " + text.text);
                }
            }
            foreach (var text in transform.GetComponents<Text>())
            {
                if (text.enabled && !string.IsNullOrEmpty(text.text))
                {
                    texts.Add(path + ": " + text.text);
                }
            }
            if (transform.GetComponent<BasicButton>() != null || transform.GetComponent<Button>() != null)
            {
                buttons.Add(path);
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                Visit(transform.GetChild(i), false, texts, buttons);
            }
        }

        static string PathOf(Transform transform)
        {
            return transform.parent == null ? transform.name : PathOf(transform.parent) + "/" + transform.name;
        }

        static IEnumerable<GameObject> Roots()
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>().Where(x => x.parent == null).Select(x => x.gameObject);
        }

        // The object at a path from its root ("TitleMenu/playButton"), or whose path ends so; active ones only.
        static GameObject FindActive(string path)
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>()
                .Where(x => x.gameObject.activeInHierarchy)
                .Select(x => new { x, path = PathOf(x) })
                .Where(x => x.path == path || x.path.EndsWith("/" + path))
                .OrderBy(x => x.path.Length)
                .Select(x => x.x.gameObject)
                .FirstOrDefault();
        }
    }
}
