// The program's start: builds the scene that a Unity scene file would hold, under an inactive
// root, wires every serialized field by reflection as the engine's scene loader does, activates
// the root and hands it to the stand-in player. An optional first argument is GameController's seed.
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityUtilities.FlexibleGridLayout;

public static class Program
{
    /// <summary>
    /// The keypad's labels in grid order. Each becomes a child button of the Buttons grid in this
    /// sequence, so reordering them moves keys on screen.
    /// </summary>
    static readonly string[] Keys = { "C", "<", "%", "÷", "7", "8", "9", "×", "4", "5", "6", "−", "1", "2", "3", "+", "0", ".", "(", ")", "=" };
    /// <summary>
    /// Each name is used twice: once as the AudioManager field that Wire sets, and once as the
    /// clip's name that the speaker line prints. Every entry must therefore match a field of
    /// AudioManager, or Wire throws.
    /// </summary>
    static readonly string[] Clips = { "correct", "wrong", "win", "lose", "select", "reveal", "click", "music" };

    public static void Main(string[] args)
    {
        // UTF-8 both ways, so that key labels such as ÷, × and − print as those characters and
        // typed commands are read the same way.
        Console.InputEncoding = Console.OutputEncoding = Encoding.UTF8;
        // With no argument the seed is 0. A first argument that is not an integer makes int.Parse
        // throw before any scene exists.
        BuildScene(args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 0);
        Player.Run(Console.In);
    }

    public static GameObject BuildScene(int seed)
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform));
        // The canvas is built inactive so that no Awake or OnEnable runs while the tree is half
        // made and fields are still unset. They run at the SetActive(true) at the end, after every
        // Wire, and only for objects that are themselves active.
        canvas.SetActive(false);
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(400f, 720f);
        canvas.AddComponent<MasterControls>();
        var controller = canvas.AddComponent<GameController>();

        var audioObject = Make("AudioManager", canvas);
        var audio = audioObject.AddComponent<AudioManager>();
        // source gets whatever AudioSource adding AudioManager put on the same object, or null if
        // it brought none. musicSource gets a separate source on a child named Music.
        Wire(audio, "source", audioObject.GetComponent<AudioSource>(), "musicSource", Make("Music", audioObject).AddComponent<AudioSource>());
        foreach (var clip in Clips) Wire(audio, clip, new AudioClip { name = clip });

        var menu = Make("Menu", canvas);
        var easy = MakeButton("Easy", menu);
        var normal = MakeButton("Normal", menu);
        var hard = MakeButton("Hard", menu);
        var scaling = MakeButton("Scaling", menu);
        var settingsButton = MakeButton("Settings", menu);
        var settings = Make("Settings", menu);
        settings.SetActive(false);
        // The Settings button toggles its sibling panel, which starts hidden.
        settingsButton.onClick.AddListener(() => settings.SetActive(!settings.activeSelf));
        var panel = Make("Panel", settings);
        // The exit button's object is named ExitButton but its label reads Exit; the player's
        // click command matches either.
        Wire(settings.AddComponent<SettingsPanel>(),
            "exitFlip", panel.AddComponent<UIFlipIn>(),
            "masterSlider", MakeSlider("MasterSlider", panel), "masterLabel", MakeText("MasterLabel", panel),
            "musicSlider", MakeSlider("MusicSlider", panel), "musicLabel", MakeText("MusicLabel", panel),
            "sfxSlider", MakeSlider("SfxSlider", panel), "sfxLabel", MakeText("SfxLabel", panel),
            "exitButton", MakeButton("ExitButton", panel, "Exit"));

        var game = Make("Game", canvas);
        var difficulty = MakeText("Difficulty", game);
        var targets = Make("Targets", game);
        // Five target texts named T1 to T5. GameController is given only their parent, as
        // targetsRoot.
        for (int i = 1; i <= 5; i++) MakeText("T" + i, targets);
        var targetScore = MakeText("TargetScore", game);
        var score = MakeText("Score", game);
        var levels = MakeText("Levels", game);
        var calculatorObject = Make("Calculator", game);
        var calculator = calculatorObject.AddComponent<Calculator>();
        MakeText("ResultText", calculatorObject);
        var keypad = Make("Buttons", calculatorObject);
        ((RectTransform)keypad.transform).sizeDelta = new Vector2(344f, 468f);
        var grid = keypad.AddComponent<FlexibleGridLayoutGroup>();
        grid.widthMode = FlexibleGridLayoutGroup.CellSizeMode.Expand;
        grid.cellSize = new Vector2(80f, 60f);
        grid.spacing = new Vector2(8f, 8f);
        foreach (var label in Keys)
        {
            var key = MakeButton(label, keypad);
            // A value of 0.2 on each channel prints as #333333 on the screen (0.2 × 255 = 51 =
            // 0x33).
            key.GetComponent<Image>().color = new Color(0.2f, 0.2f, 0.2f);
            // The ColorPulse is added here and its Pulse becomes the key's first click listener.
            key.onClick.AddListener(key.gameObject.AddComponent<ColorPulse>().Pulse);
            // A FlexibleGridCell is added only where a span is needed: "0" is two columns wide and
            // "=" two rows tall, and every other key takes one cell.
            if (label == "0") key.gameObject.AddComponent<FlexibleGridCell>().columnSpan = 2;
            if (label == "=") key.gameObject.AddComponent<FlexibleGridCell>().rowSpan = 2;
        }

        var pauseButton = MakeButton("PauseButton", canvas, "Pause");
        var pause = Make("Pause", canvas);
        pause.SetActive(false);
        pause.AddComponent<UIFlipIn>();
        var resume = MakeButton("Resume", pause);
        // Pause and End each hold a button named Menu, and the main panel is also named Menu. A
        // click by that label finds the first active one in hierarchy order.
        var pauseMenu = MakeButton("Menu", pause);

        var end = Make("End", canvas);
        end.SetActive(false);
        var title = MakeText("Title", end);
        var detail = MakeText("Detail", end);
        var next = MakeButton("Next", end);
        var retry = MakeButton("Retry", end);
        var endMenu = MakeButton("Menu", end);

        var overlay = Make("FlashOverlay", canvas);
        var overlayRect = (RectTransform)overlay.transform;
        overlayRect.anchorMin = Vector2.zero;
        overlayRect.anchorMax = new Vector2(1f, 1f);
        // Anchors at 0..1 with a zero sizeDelta make the overlay's rect equal its parent's: 400 ×
        // 720 here.
        overlayRect.sizeDelta = Vector2.zero;
        overlay.AddComponent<Image>();

        // Every name must equal a field of GameController. mediumBtn receives the button labelled
        // Normal. ScreenShake goes on the game panel and ScreenFlash on the overlay, both added
        // while the canvas is still inactive.
        Wire(controller, "seed", seed, "menuPanel", menu, "gamePanel", game, "calculator", calculator,
            "easyBtn", easy, "mediumBtn", normal, "hardBtn", hard, "scalingBtn", scaling,
            "targetsRoot", targets.transform, "difficultyText", difficulty, "targetScoreText", targetScore,
            "scoreText", score, "levelCountText", levels,
            "pausePanel", pause, "pauseButton", pauseButton, "resumeButton", resume, "pauseMenuButton", pauseMenu,
            "endPanel", end, "endTitleText", title, "endDetailText", detail,
            "nextLevelButton", next, "retryButton", retry, "endMenuButton", endMenu,
            "screenShake", game.AddComponent<ScreenShake>(), "screenFlash", overlay.AddComponent<ScreenFlash>());

        // Activation awakes and enables the behaviours on active objects under the canvas, the
        // canvas's own first and then its children depth first. Start waits for the player's first
        // frame.
        canvas.SetActive(true);
        return canvas;
    }

    static GameObject Make(string name, GameObject parent)
    {
        // A new GameObject starts as a scene root and SetParent moves it under parent, so the
        // order of Make calls becomes the children's order.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform);
        return go;
    }

    static TMP_Text MakeText(string name, GameObject parent) => Make(name, parent).AddComponent<TextMeshProUGUI>();

    /// <summary>
    /// The label text defaults to the object's name. The Button is added last and returned.
    /// </summary>
    static Button MakeButton(string name, GameObject parent, string label = null)
    {
        var go = Make(name, parent);
        go.AddComponent<Image>();
        MakeText("Label", go).text = label ?? name;
        return go.AddComponent<Button>();
    }

    static Slider MakeSlider(string name, GameObject parent) => Make(name, parent).AddComponent<Slider>();

    /// <summary>Sets serialized fields by name, as the scene loader does: name, value, name, value ...</summary>
    static void Wire(object target, params object[] fields)
    {
        // Reads the arguments as name/value pairs, so an odd count runs past the end. A name with
        // no instance field, public or private, makes GetField return null, so SetValue throws.
        for (int i = 0; i < fields.Length; i += 2)
            target.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SetValue(target, fields[i + 1]);
    }
}
