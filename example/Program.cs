// The start: plays the engine's part. It builds the scene that Unity would load (a phone in portrait,
// 1080x1920 at 480 dpi, Android), sets each behaviour's fields and wires the buttons, then runs the
// player's typed commands, one a line, and at the end of input quits as the engine does.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using uCPf;
using VoxelBusters.NativePlugins;

/// <summary>
/// Build must run before any command: Execute and Find act on the one scene it makes, held in
/// static state.
/// </summary>
public static class Program {
    public static void Main(string[] args) {
        // The first argument names the folder for data and saved files; without one, a folder
        // named data in the working directory is used.
        Build(args.Length > 0 ? args[0] : "data");
        string line;
        while ((line = Console.ReadLine()) != null) {
            // Whitespace-only lines are skipped; split, they would leave no first word, and
            // Execute would only report that it could not run them.
            if (line.Trim().Length > 0) {
                Execute(line);
            }
        }
        // Reached when ReadLine gives null, the end of input, after the last command has run.
        Engine.Quit();
    }

    /// <summary>
    /// Builds the scene inactive, so that every field is set before Awake, then activates it and runs
    /// the first frame (Start).
    /// </summary>
    public static void Build(string dataFolder) {
        Directory.CreateDirectory(dataFolder);
        // Both paths are the same full path, so Keys.cs from Local.generateKeys and the exported
        // avatar PNGs land in this one folder.
        Application.persistentDataPath = Application.dataPath = Path.GetFullPath(dataFolder);
        Application.platform = RuntimePlatform.Android;
        Screen.width = 1080;
        Screen.height = 1920;
        Screen.dpi = 480;

        GameObject scene = new GameObject("Scene");
        scene.SetActive(false);
        GameObject prefabs = Make("Prefabs", scene);
        // Prefabs stays inactive, so its templates are skipped by show and by click's active-only
        // Find; Call's Find still reaches them.
        prefabs.SetActive(false);
        Button cell = Make("Cell", prefabs, typeof(Image), typeof(Button)).GetComponent<Button>();
        // TableViewController.SetColumns steps cells by this width: with four columns, cell 5 sits
        // at (135, -135).
        cell.GetComponent<RectTransform>().sizeDelta = new Vector2(135, 135);
        // TableViewController.Reload looks up the children lock and selected by name, so every
        // cell made from this template needs both.
        Make("lock", cell.gameObject, typeof(Image));
        Make("selected", cell.gameObject, typeof(Image));

        GameObject canvas = Make("Canvas", scene, typeof(Canvas));
        canvas.transform.localScale = new Vector3(2, 2, 1);
        Camera.main = Make("Main Camera", scene, typeof(Camera)).GetComponent<Camera>();

        Layers layers = Make("Layers", canvas, typeof(Layers)).GetComponent<Layers>();
        TabViewController tabView = Make("TabViewController", canvas, typeof(TabViewController)).GetComponent<TabViewController>();
        tabView.tabBar = Make("Tabs", tabView.gameObject).transform;
        // AddTab clones this template once per tab, names the clone tab_ followed by its index and
        // puts it under Tabs, where click can reach it.
        tabView.tabTemplate = Make("Tab", prefabs, typeof(Image), typeof(Button)).GetComponent<Button>();
        tabView.tableViewController = Make("TableViewController", tabView.gameObject, typeof(TableViewController)).GetComponent<TableViewController>();
        tabView.tableViewController.cellTemplate = cell;
        ColorPicker picker = Make("ColorPicker", tabView.gameObject, typeof(ColorPicker)).GetComponent<ColorPicker>();
        // Hidden until a palette tab opens it; its change event is wired here, before Awake, to
        // Layers.changeColor.
        picker.gameObject.SetActive(false);
        picker.onValueChanged += layers.changeColor;

        layers.canvas = canvas.GetComponent<Canvas>();
        layers.tabViewController = tabView;
        layers.colorPicker = picker;
        layers.spriteTemplate = Make("Sprite", prefabs, typeof(Image)).GetComponent<Image>();
        layers.containerTemplate = Make("Container", prefabs);
        layers.MediaIcon = (Sprite) Resources.Load("icons/photo", typeof(Sprite));
        layers.menuPanel = Make("MenuPanel", canvas);
        layers.menuPanel.SetActive(false);
        layers.menuButton = MakeButton("MenuButton", canvas, () => {
            layers.menuPanel.SetActive(!layers.menuPanel.activeSelf);
            if (layers.menuPanel.activeSelf) {
                layers.HideBanner();
            } else {
                layers.ShowBanner();
            }
        });
        layers.shareButton = MakeButton("ShareButton", canvas, layers.ShareAvatar);
        layers.exporter = Make("Exporter", canvas);
        layers.exporter.SetActive(false);
        // A child of Exporter, so it shows only while the exporter overlay is active.
        layers.ProgressBar = Make("ProgressBar", layers.exporter, typeof(Image));
        layers.offlineAds = Make("OfflineAds", canvas, typeof(OfflineAds)).GetComponent<OfflineAds>();
        layers.offlineAds.banner = Make("OfflineBanner", layers.offlineAds.gameObject, typeof(Image)).GetComponent<RectTransform>();
        // Width 540 and height 0: OfflineAds.ShowBanner keeps this width and sets only the height.
        layers.offlineAds.banner.sizeDelta = new Vector2(540, 0);
        layers.offlineAds.banner.gameObject.SetActive(false);

        GDPR gdpr = Make("GDPR", canvas, typeof(GDPR)).GetComponent<GDPR>();
        gdpr.Layers = layers;
        gdpr.GDPRLink = "https://example.com/privacy";
        gdpr.panel = Make("GDPRPanel", canvas);
        gdpr.panel.SetActive(false);
        gdpr.nextPanel = Make("NextPanel", canvas);
        gdpr.nextPanel.SetActive(false);
        gdpr.gdprButton = MakeButton("GDPRButton", canvas, () => gdpr.panel.SetActive(true));
        // Each object holds a Text, since MakeButton adds one, and is named as a constant of Keys;
        // with the two unlock panel objects appended below, all six go to LocalizationUI.
        GameObject[] texts = {
            Make("gdprquestion", gdpr.panel, typeof(Text)), MakeButton("yes", gdpr.panel, gdpr.ClickYes),
            MakeButton("no", gdpr.panel, gdpr.ClickNo), MakeButton("privacy", gdpr.panel, gdpr.ClickURL)
        };

        layers.UnlockPanel = Make("UnlockPanel", canvas);
        layers.UnlockPanel.SetActive(false);
        UnlockController unlock = Make("UnlockController", canvas, typeof(UnlockController)).GetComponent<UnlockController>();
        unlock.Layers = layers;
        MemoryGameController game = Make("MemoryGameController", canvas, typeof(MemoryGameController)).GetComponent<MemoryGameController>();
        game.gameObject.SetActive(false);
        game.Layers = layers;
        game.UnlockController = unlock;
        game.Timer = Make("Timer", game.gameObject, typeof(Text)).GetComponent<Text>();
        game.Sprites = Enumerable.Range(0, 6).Select(i => (Sprite) Resources.Load("cards/" + i, typeof(Sprite))).ToArray();
        game.GameField = Enumerable.Range(0, 12).Select(i => {
            // Each card holds its MemoryGameCard, background Image and Button, plus a child named
            // picture for the face; Find by the name picture gives card_0's.
            MemoryGameCard card = Make("card_" + i, game.gameObject, typeof(MemoryGameCard), typeof(Image), typeof(Button)).GetComponent<MemoryGameCard>();
            card.Background = card.GetComponent<Image>();
            card.Button = card.GetComponent<Button>();
            card.Image = Make("picture", card.gameObject, typeof(Image)).GetComponent<Image>();
            card.CardBack = (Sprite) Resources.Load("cards/back", typeof(Sprite));
            card.CardWhite = (Sprite) Resources.Load("cards/white", typeof(Sprite));
            return card;
        }).ToArray();
        texts = texts.Concat(new[] {
            Make("unlockquestion", layers.UnlockPanel, typeof(Text)), MakeButton("play", layers.UnlockPanel, () => game.gameObject.SetActive(true))
        }).ToArray();
        Make("LocalizationUI", canvas, typeof(LocalizationUI)).GetComponent<LocalizationUI>().goArray = texts;

        MoveBetweenTwoPoints cloud = Make("Cloud", canvas, typeof(MoveBetweenTwoPoints)).GetComponent<MoveBetweenTwoPoints>();
        cloud.Point2 = new Vector3(100, 0, 0);
        cloud.moveTime = 5;

        scene.SetActive(true);
        Engine.Run(Time.deltaTime);
    }

    private static GameObject Make(string name, GameObject parent, params Type[] components) {
        GameObject go = new GameObject(name);
        // worldPositionStays false keeps the new object's local position, rotation and scale as
        // made, instead of adjusting them to keep its world placement.
        go.transform.SetParent(parent.transform, false);
        foreach (Type type in components) {
            go.AddComponent(type);
        }
        return go;
    }

    /// <summary>A button with a Text label, wired to call on a click.</summary>
    private static GameObject MakeButton(string name, GameObject parent, Action call) {
        GameObject go = Make(name, parent, typeof(Button), typeof(Text));
        // The lambda turns the Action into onClick's listener type; the call runs each time
        // onClick is invoked, as the click command does.
        go.GetComponent<Button>().onClick.AddListener(() => call());
        return go;
    }

    /// <summary>Runs one typed command and prints what it did, or why it could not.</summary>
    public static void Execute(string line) {
        // Splits on single spaces and drops empty entries, so runs of spaces act as one; a tab is
        // not a separator.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        Console.WriteLine("> " + line);
        try {
            switch (words[0]) {
                case "click":
                    // Only an object whose every ancestor is active can be clicked; a button under
                    // a hidden panel fails with no active object.
                    Find(words[1], true).GetComponent<Button>().onClick.Invoke();
                    break;
                case "wait":
                    // wait SECONDS, read with the invariant culture, so a decimal point is
                    // expected whatever the system culture.
                    Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "screen":
                    // screen WIDTH HEIGHT, integers in the current culture; one frame then runs so
                    // behaviours see the new size.
                    Screen.width = int.Parse(words[1]);
                    Screen.height = int.Parse(words[2]);
                    Engine.Run(Time.deltaTime);
                    break;
                case "pick":
                    // pick NAME only stores the name in the media library's nextPick; this command
                    // runs no frame.
                    NPBinding.MediaLibrary.nextPick = words[1];
                    break;
                case "color":
                    // color R G B: numbers read with the invariant culture; words past the third
                    // are ignored, and fewer than three fail on the index.
                    float[] rgb = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                    // The picker must be active, that is, a palette tab open, or Find throws.
                    Find("ColorPicker", true).GetComponent<ColorPicker>().color = new Color(rgb[0], rgb[1], rgb[2]);
                    break;
                case "show":
                    foreach (GameObject root in Engine.Roots()) {
                        Show(root.transform, 0);
                    }
                    break;
                default:
                    Call(words);
                    break;
            }
            Console.WriteLine("  done at " + Time.time.ToString("F2", CultureInfo.InvariantCulture) + " s");
        } catch (Exception e) {
            // Methods run through reflection throw TargetInvocationException around their own
            // exception, so the inner message is printed; a missing word, as in click with no
            // name, also ends here as an index out of range.
            Console.WriteLine("  could not: " + (e is TargetInvocationException ? e.InnerException : e).Message);
        }
    }

    /// <summary>
    /// OBJECT.METHOD ARGS: calls that public method of a component of the object, the arguments
    /// converted to its parameter types; parameters past the arguments get their default.
    /// </summary>
    private static void Call(string[] words) {
        // Without a dot target has one element and target[1] throws, which Execute reports.
        string[] target = words[0].Split('.');
        string[] args = words.Skip(1).ToArray();
        // Inactive objects are searched too, so methods of hidden objects or of the templates
        // under Prefabs can be called.
        GameObject go = Find(target[0], false);
        foreach (Component c in go.GetComponents<Component>()) {
            // Among public methods of that name with at least as many parameters as arguments, the
            // fewest wins: with one argument, M(int) beats M(int, bool). Components are tried in
            // order; the first match is used.
            MethodInfo method = c.GetType().GetMethods().Where(m => m.Name == target[1] && m.GetParameters().Length >= args.Length)
                .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            if (method != null) {
                // Each argument string is converted with the invariant culture, so 2.5 parses as a
                // float or double anywhere.
                object result = method.Invoke(c, method.GetParameters().Select((p, i) => i < args.Length
                    ? Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)
                    : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null).ToArray());
                if (method.ReturnType != typeof(void)) {
                    Console.WriteLine("  returned " + result);
                }
                return;
            }
        }
        throw new MissingMethodException(target[0] + " has no method " + target[1] + " taking " + args.Length + " arguments");
    }

    /// <summary>The first object of that name, depth first; with activeOnly only among the active ones.</summary>
    public static GameObject Find(string name, bool activeOnly) {
        foreach (GameObject root in Engine.Roots()) {
            GameObject found = Find(root.transform, name, activeOnly);
            if (found) {
                return found;
            }
        }
        throw new ArgumentException("no " + (activeOnly ? "active " : "") + "object " + name);
    }

    private static GameObject Find(Transform t, string name, bool activeOnly) {
        // With activeOnly an inactive object ends the search below it, so a child under an
        // inactive parent is never found.
        if (activeOnly && !t.gameObject.activeSelf) {
            return null;
        }
        // Each object is tested before its children, so with duplicate names the first met, depth
        // first, wins.
        if (t.name == name) {
            return t.gameObject;
        }
        for (int i = 0; i < t.childCount; i++) {
            GameObject found = Find(t.GetChild(i), name, activeOnly);
            if (found) {
                return found;
            }
        }
        return null;
    }

    /// <summary>Prints the active objects as a tree, with their sprite, colour, text, size and positions.</summary>
    private static void Show(Transform t, int depth) {
        // An inactive object and everything beneath it are left out, even children that are
        // themselves active.
        if (!t.gameObject.activeSelf) {
            return;
        }
        string line = new string(' ', depth * 2) + t.name;
        Image image = t.GetComponent<Image>();
        if (image && image.sprite) {
            line += " [" + image.sprite.name + (image.color.Equals(Color.white) ? "" : " " + image.color) + "]";
        }
        Text text = t.GetComponent<Text>();
        if (text && text.text != null) {
            line += " \"" + text.text + "\"";
        }
        RectTransform rect = (RectTransform) t;
        if (!rect.sizeDelta.Equals(Vector2.zero)) {
            line += " size " + rect.sizeDelta;
        }
        if (!rect.anchoredPosition.Equals(Vector2.zero)) {
            line += " at " + rect.anchoredPosition;
        }
        if (!t.position.Equals(new Vector3())) {
            line += " position " + t.position;
        }
        Console.WriteLine(line);
        for (int i = 0; i < t.childCount; i++) {
            Show(t.GetChild(i), depth + 1);
        }
    }
}
