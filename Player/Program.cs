// The player: the host's part that Unity's player would do. It holds the build list, builds the two scenes'
// objects and fields as their scene files would, runs the frames, and reads commands from standard input.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Start loads the main menu before the first read; the loop stops at the end of input or,
    /// checked before each read, once Application.Quit has been called.
    /// </summary>
    public static void Main()
    {
        Start();
        string line;
        while (!Application.quitRequested && (line = Console.ReadLine()) != null)
            Command(line);
    }

    // Build list: 0 a splash scene that these sources don't hold, 1 the main menu, 2 the drift stage.
    public static void Start()
    {
        // Set so that float.Parse of command arguments and the F1 and F2 formats in Show use a dot
        // whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Index 0 builds no objects; Load(1) skips it and starts on the main menu.
        Engine.buildList = new (string, Action)[] { ("Splash", () => { }), ("MainMenu", MainMenuScene), ("DriftStage", DriftStageScene) };
        Engine.Load(1);
    }

    /// <summary>
    /// The GameObject constructor puts the object in Engine.objects, and a null parent keeps it at
    /// the scene root.
    /// </summary>
    static GameObject Make(string name, GameObject parent = null)
    {
        GameObject made = new GameObject(name);
        made.transform.SetParent(parent?.transform);
        return made;
    }

    static Text Label(string name, GameObject parent, string text = "")
    {
        Text label = Make(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static void MainMenuScene()
    {
        GameObject canvas = Make("Canvas");
        MainMenu menu = Make("MainMenu").AddComponent<MainMenu>();
        menu.fwdIcon = Make("FwdIcon", canvas);
        menu.rwdIcon = Make("RwdIcon", canvas);
        menu.topSpeedSlider = Make("TopSpeedSlider", canvas).AddComponent<Slider>();
        menu.accelSlider = Make("AccelSlider", canvas).AddComponent<Slider>();
        menu.gripSlider = Make("GripSlider", canvas).AddComponent<Slider>();
        menu.highscoreText = Label("HighscoreText", canvas);
        GameObject cam = Make("MainCamera");
        cam.transform.position = new Vector3(0, 3, -8);
        cam.transform.LookAt(Vector3.zero);
        cam.AddComponent<RotateCamera>().speed = 5;
        Make("Decoration").AddComponent<SmoothRandomPosition>().transform.position = new Vector3(0, 4, 4);
    }

    static void DriftStageScene()
    {
        // Load keeps scripts asleep while this method runs, so every field below is set before any
        // Awake.
        ChaseCamera cam = Make("MainCamera").AddComponent<ChaseCamera>();
        GameManager game = Make("GameManager").AddComponent<GameManager>();
        game.cam = cam;
        // Gives null when Resources holds no Particles/Crash.json, and the as cast keeps it null.
        game.crashEffect = Resources.Load("Particles/Crash") as GameObject;
        game.gameWindow = Make("GameWindow");
        game.driftScoreText = Label("DriftScoreText", game.gameWindow);
        game.cornersPassedText = Label("CornersText", game.gameWindow, "0");
        game.gameOverWindow = Make("GameOverWindow");
        game.highscoreText = Label("HighscoreText", game.gameOverWindow);
        game.newBestText = Label("NewBestText", game.gameOverWindow, "New best!").gameObject;
        // Both are hidden before Awake runs; the new-best text is also off in itself, so it stays
        // hidden if its window is shown.
        game.gameOverWindow.SetActive(false);
        game.newBestText.SetActive(false);

        TrackGenerator track = Make("Track").AddComponent<TrackGenerator>();
        GameObject car = Make("Car");
        car.AddComponent<CarController>().track = track;
        // A centre of 0.5 with a height of 1 spans the car's origin up to y 1, so the box rests on
        // the road's top face at y 0.
        BoxCollider box = car.AddComponent<BoxCollider>();
        box.center = new Vector3(0, 0.5f, 0);
        box.size = new Vector3(1.6f, 1, 3.6f);
        car.AddComponent<Rigidbody>();
        // Two skidmarks sit 0.8 left and right (the box's half width), 1.3 behind the centre and
        // 0.05 above the box's base.
        foreach (float x in new[] { -0.8f, 0.8f })
            Make("Skidmark", car).AddComponent<Skidmark>().transform.localPosition = new Vector3(x, 0.05f, -1.3f);
        cam.target = car.transform;
    }

    public static void Command(string line)
    {
        // RemoveEmptyEntries drops runs of spaces, so an empty or blank line gives no words and
        // reaches case null.
        string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (word.FirstOrDefault())
        {
            case "wait":
                // Seconds are divided by deltaTime and rounded: wait 2 runs 120 frames at 1/60 s,
                // and wait 0.01 rounds 0.6 up to 1; a quit ends the run early.
                for (int frames = (int)Math.Round(float.Parse(word[1]) / Time.deltaTime); frames > 0 && !Application.quitRequested; frames--)
                    Engine.Frame();
                break;
            case "hold": Input.mouseHeld = true; break;
            // The release flag, like a drag or a key, lasts until Input.EndFrame at the end of the
            // next frame, while the held flag stays until changed.
            case "release": Input.mouseHeld = false; Input.mouseReleased = true; break;
            case "drag": Input.mouseX = float.Parse(word[1]); break;
            case "pointer": EventSystem.current.pointerOverUI = word[1] == "ui"; break;
            case "key": Input.keyReleased = Enum.Parse<KeyCode>(word[1]); break;
            // Replaces the generator, so later draws repeat for the same seed; rows the track
            // built at load are not redrawn.
            case "seed": UnityEngine.Random.InitState(int.Parse(word[1])); break;
            case "click": Click(word[1], word.Skip(2).ToArray()); break;
            // With no text every object is printed, since every path contains the empty string.
            case "show": Show(word.Length > 1 ? word[1] : ""); break;
            case null: break;
            default: Console.WriteLine("commands: wait S, hold, release, drag DX, pointer ui|scene, key NAME, seed N, click METHOD [ARG], show [TEXT]"); break;
        }
    }

    // Calls the public method on the scene's script that has it, as a UI button does.
    static void Click(string method, string[] args)
    {
        // Goes through Engine.objects in the order they were made, inactive ones too, and calls
        // the first script whose type has a public method of that name.
        foreach (MonoBehaviour script in Engine.objects.SelectMany(g => g.GetComponents<MonoBehaviour>()))
        {
            var called = script.GetType().GetMethod(method);
            if (called != null)
            {
                // Each parameter takes the word in its place, converted to its type, so click NAME
                // 2.5 passes 2.5 to a float parameter; extra words are ignored.
                called.Invoke(script, called.GetParameters().Select((p, i) => Convert.ChangeType(args[i], p.ParameterType)).ToArray());
                return;
            }
        }
        Console.WriteLine("no script has " + method);
    }

    /// <summary>
    /// Joins names from the root down, as in GameWindow/DriftScoreText.
    /// </summary>
    static string Path(GameObject g) => g.transform.parent == null ? g.name : Path(g.transform.parent.gameObject) + "/" + g.name;

    // Prints each object whose path holds the text, with what its parts hold.
    static void Show(string text)
    {
        foreach (GameObject g in Engine.objects.Where(g => Path(g).Contains(text)))
            Console.WriteLine($"{Path(g)} {(g.activeInHierarchy ? "active" : "inactive")} at {g.transform.position} rotation {g.transform.rotation.eulerAngles}"
                + string.Concat(g.GetComponents<Component>().Select(Part)));
    }

    /// <summary>
    /// Components of any other type, the Transform among them, add nothing.
    /// </summary>
    static string Part(Component part) => part switch
    {
        Text t => $" text \"{t.text}\"",
        Slider s => $" slider {s.value:F1} in {s.minValue:F1}..{s.maxValue:F1}",
        ParticleSystem p => $" emission {(p.emission.enabled ? "on" : "off")} alpha {p.startColor.a:F2}",
        MeshFilter f => $" mesh {f.mesh.vertices.Length} vertices",
        _ => ""
    };
}
