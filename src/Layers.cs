/*
 * Drives an avatar editor and its ad banners. Awake reads a padding table, and Start builds Layer
 * objects from an XML resource. Start then registers a grid tab or palette tab per root layer,
 * creates a display container for each leaf layer in z order, and restores the autosave. Avatar
 * state goes to persistentDataPath as hand-built JSON, and a picked background image is stored in
 * a separate file. Banner handling switches between an online banner and an offline fallback.
 * LateUpdate runs the timed handover between them and re-lays out the tab view whenever the screen
 * size changes. Start must run before any save, load or part change, because those read
 * layersDictionary and currentLayer.
 */
using GoogleMobileAds.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using uCPf;

public class Layers : MonoBehaviour {

    /// <summary>
    /// Static, so it is shared by every instance. Each line of images/sizes of the form "name a b
    /// c" maps name to those three ints, and a later line with the same name overwrites the earlier
    /// one.
    /// </summary>
    public static Dictionary<string, int[]> paddings = new Dictionary<string, int[]>();

    public Canvas canvas;

    /// <summary>
    /// Set only by changeLayer. ChangePart and ResetLayer dereference it without a null check, so
    /// Start selects "background" before any cell can be clicked.
    /// </summary>
    private Layer currentLayer;

    public Dictionary<string, Layer> layersDictionary = new Dictionary<string, Layer>();

    public Dictionary<string, Sprite> previewsDictionary = new Dictionary<string, Sprite>();

    public GameObject partsContainer;

    public GameObject menuPanel;
    public GameObject UnlockPanel;

    public GameObject menuButton;
    public GameObject shareButton;

    public Image spriteTemplate;
    public GameObject containerTemplate;

    /// <summary>
    /// Leaf layers only: every child layer, plus each root that has no children. Sorted by
    /// ascending z, and used for color saving and for export and share.
    /// </summary>
    private List<Layer> loadedParts;

    private RectTransform tabViewTransform;
    public TabViewController tabViewController;
    public ColorPicker colorPicker;

    public GameObject exporter;

    public OfflineAds offlineAds;

    public Sprite MediaIcon;

    /// <summary>
    /// Chosen by platform in RequestBanner and RequestInterstitial; iPhone uses the iOS ids and
    /// every other platform uses the Android ones.
    /// </summary>
    private string ANDROIDbannerId = "YOUR_ANDROID_BANNER_AD_UNIT_ID";
    private string ANDROIDinterstitialId = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";

    private string IOSbannerId = "YOUR_IOS_BANNER_AD_UNIT_ID";
    private string IOSinterstitialId = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";

    private InterstitialAd interstitial;
    private BannerView bannerView;

    /// <summary>
    /// Handover state. useOfflineAds selects which banner Show and Hide act on, and the two flags
    /// make each timed step in LateUpdate fire once.
    /// </summary>
    private bool useOfflineAds = false;
    private bool offlineHided = false;
    private bool onlineShowed = false;

    /// <summary>
    /// -1 means nothing new. 0 means an unlock count was seeded this launch, and 1 means some layer
    /// still has locked previews. When several layers match, the last one processed decides the
    /// value.
    /// </summary>
    public short HasNewContent = -1;

    public GameObject loadScreen;
    public Text loadProgress;

    private int currentLoadedLayer = 0;
    private int currentLoadedPart = 0;

    public GameObject ProgressBar;
    private RectTransform TransformProgressBar;

    /// <summary>
    /// float.MaxValue means "not scheduled". HandleOnAdLoaded sets real times, and LateUpdate
    /// compares them with Time.time.
    /// </summary>
    private float hideOfflineAdsTime = float.MaxValue;
    private float startShowAdsTime = float.MaxValue;

    private string progress = string.Empty;

    private bool loadPreview = true;

    /// <summary>
    /// Set by StartAds; until then LateUpdate skips all ad logic.
    /// </summary>
    private bool startAds = false;

    void Awake () {
        Debug.Log (Screen.dpi + "  " + canvas.referencePixelsPerUnit + " " + canvas.scaleFactor + " ");
        TextAsset txt = (TextAsset) Resources.Load ("images/sizes", typeof (TextAsset));
        // Blank or one-character lines are skipped, and so are lines with fewer than three
        // space-separated words.
        if (txt.text != null) {
            string[] words = txt.text.Split (new char[] { '\n' });
            for (int i = 0; i < words.Length; i++) {
                if (words[i].Length > 1) {
                    String[] pn = words[i].Split (new char[] { ' ' });
                    if (pn.Length > 2) {
                        int[] array = new int[] { int.Parse (pn[1]), int.Parse (pn[2]), int.Parse (pn[3]) };
                        paddings[pn[0]] = array;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts at zero so the first LateUpdate always sees a size change and runs the initial
    /// layout.
    /// </summary>
    private Vector2 oldResolution = Vector2.zero;
    // Use this for initialization
    void Start () {
        tabViewTransform = tabViewController.GetComponent<RectTransform>();
        TransformProgressBar = ProgressBar.GetComponent<RectTransform>();

        XmlDocument doc = new XmlDocument ();

        TextAsset txt = (TextAsset) Resources.Load ("xml/avatar", typeof (TextAsset));
        doc.LoadXml (txt.text);
        loadedParts = new List<Layer> ();

        // Each child of the root parts element becomes a root Layer. Dictionary.Add throws if two
        // nodes yield the same title.
        foreach (XmlNode parts in doc.SelectNodes ("parts")) {
            foreach (XmlNode part in parts.ChildNodes) {
                Layer root = this.ParseLayer (part);
                string title = root.GetTitle ();
                layersDictionary.Add (root.GetTitle (), root);

                List<Sprite> previews = new List<Sprite> ();
                // Loads p/<title>_0, _1 and so on until the first missing index, and setting i
                // past the bound ends the scan. For example, sprites _0 to _4 present gives five
                // previews and five AddPart calls.
                for (int i = 0; i < 1000; i++) {
                    Sprite sprite = Resources.Load("p/" + title + "_" + i, typeof(Sprite)) as Sprite;
                    if (sprite != null) {
                        previews.Add(sprite);
                        root.AddPart ();
                        previewsDictionary.Add (root.GetTitle () + "_" + i, sprite);
                    } else {
                        i = 10000;
                    }
                }

                // A stored 0 or a missing key seeds the unlock count with half the previews,
                // rounded down, so 7 previews gives 3. With fewer than two previews the seed is 0,
                // and this branch runs again on every launch.
                string unlockKey = "unlocks-" + title;
                int unlocked = PlayerPrefs.GetInt (unlockKey, 0);
                if (unlocked == 0) {
                    unlocked = previews.Count / 2;
                    PlayerPrefs.SetInt (unlockKey, unlocked);
                    HasNewContent = 0;
                } else if (unlocked < previews.Count) {
                    HasNewContent = 1;
                }
                root.SetImagesCount (previews.Count);
                root.SetUnlockedImagesCount (unlocked);

                // The same two delegates are registered on every pass. They route clicks and
                // selection checks to whichever layer is current.
                tabViewController.SetCellClickEvent (ChangePart);
                tabViewController.SetSelectedFunction (IsSelectedPart);
                // A grid tab appears only when there is a choice to make: more than one part, or a
                // layer that can be hidden. For background, MediaIcon is inserted at cell 0, which
                // shifts every real preview up by one cell.
                if (root.Size () > 1 || root.isNullable ()) {
                    if (root.GetTitle ().Equals ("background")) {
                        previews.Insert (0, MediaIcon);
                    }
                    Tab tab = new GridTab (root.GetTitle (), Resources.Load ("icons/" + root.GetTitle (), typeof (Sprite)) as Sprite, ChangePart, IsSelectedPart, previews.ToArray ());
                    tabViewController.AddTab (tab, changeLayer);
                }
                // Only layers with an explicit colorize attribute get a palette tab, which uses
                // the "<title>_fill" icon.
                if (root.isColorizeManager ()) {
                    Tab tab = new PaletteTab (root.GetTitle (), Resources.Load ("icons/" + root.GetTitle () + "_fill", typeof (Sprite)) as Sprite, root, colorPicker);
                    tabViewController.AddTab (tab, changeLayer);
                }
                Resources.UnloadUnusedAssets ();

                bool hasChildren = false;
                // Children inherit nullable from a nullable or multiselect root, and multiselect
                // from a multiselect root. Only the children go into loadedParts; the root itself
                // goes in only when it has none.
                foreach (XmlNode childpart in part.ChildNodes) {
                    hasChildren = true;
                    Layer child = this.ParseLayer (childpart);
                    if (root.isNullable () || root.isMultiselect ()) {
                        child.setNullable (true);
                    }
                    if (root.isMultiselect ()) {
                        child.setMultiselect (true);
                    }
                    root.AddChild (child);
                    loadedParts.Add (child);
                }
                if (!hasChildren) {
                    loadedParts.Add (root);
                }
            }
        }
        // Sorts by ascending z. The containers below are then parented in that order, so in UI
        // sibling order a higher z draws on top.
        loadedParts.Sort ((Layer l1, Layer l2) => {
            return Math.Sign (l1.GetZ ().CompareTo (l2.GetZ ()));
        });

        // Only leaves get a container to draw into. Non-nullable layers start on part 0, while
        // nullable ones start with nothing chosen.
        foreach (var part in loadedParts) {
            if (part.GetChildsCount () <= 0) {
                string title = part.GetTitle ();
                GameObject container = Instantiate(containerTemplate);
                container.name = title;
                container.transform.SetParent (this.transform, false);

                part.SetContainer (container);
            }
            if (!part.isNullable ()) {
                part.SetPart (0);
            }
        }
        
        // Selects the first tab and makes background the current layer before the autosave is
        // restored, so currentLayer is never null afterwards.
        this.tabViewController.ChangeTab (0);
        changeLayer ("background");

        SetOffsetMin();
        LoadAvatar (false, "autoSave");
    }

    /// <summary>
    /// Callback from the media-library picker. The image is resized to 1024x1024 and set as the
    /// custom background; any exception falls back to background part 0. The autosave that follows
    /// writes the image to disk, because SaveAvatar stores it whenever background holds the
    /// int.MinValue marker.
    /// </summary>
    void CustomBackgroundSelected(ePickImageFinishReason _reason, Texture2D _image) {
        try {
            TextureScale.Bilinear(_image, 1024, 1024);
            layersDictionary["background"].SetCustomImage(_image);
        }
        catch (Exception) {
            layersDictionary["background"].SetPart(0);
        }
        SaveAvatar(string.Empty);
        tabViewController.updateSelected();
    }

    /// <summary>
    /// Does nothing until RequestInterstitial has created the ad. After showing it, or finding it
    /// not yet loaded, it requests the next one so a later call has something to show.
    /// </summary>
    public void ShowInterstitial() {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
            if (interstitial != null) {
                if (interstitial.IsLoaded()) {
                    interstitial.Show();
                }
                this.RequestInterstitial();
            }
        }
    }

    /// <summary>
    /// The InterstitialAd object is created once and reused; each call only loads a new request. An
    /// "NPA" pref equal to 1 adds the npa=1 extra, which asks for non-personalized ads.
    /// </summary>
    private void RequestInterstitial() {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
            string adUnitId = Application.platform == RuntimePlatform.IPhonePlayer ? IOSinterstitialId : ANDROIDinterstitialId;
            if (interstitial == null) {
                interstitial = new InterstitialAd(adUnitId);
            }

            AdRequest request = null;
            if (PlayerPrefs.GetInt("NPA", -1) == 1) {
                request = new AdRequest.Builder().AddExtra("npa", "1").Build();
            } else {
                request = new AdRequest.Builder().Build();
            }
            interstitial.LoadAd(request);
        }
    }

    public void HideBanner() {
        if (useOfflineAds) {
            offlineAds.HideBanner();
        } else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
            if (bannerView != null) {
                bannerView.Hide();
            }
        }
    }

    /// <summary>
    /// Nothing is shown while the menu panel is open. The offline banner height is divided by the
    /// canvas scale to turn pixels into canvas units.
    /// </summary>
    public void ShowBanner() {
        if (!menuPanel.activeSelf) {
            if (useOfflineAds) {
                float scale = canvas.GetComponent<RectTransform>().localScale.y;
                offlineAds.ShowBanner((int)(CalculateBannerHeight() / scale), GetAdPosition());
            } else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
                if (bannerView != null) {
                    bannerView.Show();
                }
            }
        }
    }

    /// <summary>
    /// The density factor is dpi/160 rounded. For example, at 320 dpi the factor is 2, and a 1280
    /// px screen is above 800 but not above 1440, so the height is 100 and then 110 after the 10%
    /// margin. At 80 dpi or less the factor rounds to 0, which gives a height of 0.
    /// </summary>
    private int CalculateBannerHeight() {
        int height = 0;
        float small = Screen.height;
        if (small <= 400 * Mathf.RoundToInt(Screen.dpi/160)) {
            height = 32 * Mathf.RoundToInt(Screen.dpi / 160);
        } else if (small <= 720 * Mathf.RoundToInt(Screen.dpi/160)) {
            height = 50 * Mathf.RoundToInt(Screen.dpi / 160);
        } else {
            height = 90 * Mathf.RoundToInt(Screen.dpi / 160);
        }
        height = (int) (height * 1.1f);
        return height;
    }

    /// <summary>
    /// The position argument matters only when the BannerView is first built; after that each call
    /// just loads a new request into the same view. In offline mode the fallback banner is shown at
    /// once while the online load runs.
    /// </summary>
    public void RequestBanner(AdPosition position) {
        if (useOfflineAds) {
            float scale = canvas.GetComponent<RectTransform>().localScale.y;
            offlineAds.ShowBanner((int)(CalculateBannerHeight() / scale), GetAdPosition());
        }

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
            string adUnitId = Application.platform == RuntimePlatform.IPhonePlayer ? IOSbannerId : ANDROIDbannerId;
            if (bannerView == null) {
                bannerView = new BannerView(adUnitId, AdSize.SmartBanner, position);
                bannerView.OnAdFailedToLoad += HandleOnAdFailedToLoad;
                bannerView.OnAdOpening += HandleOnAdOpening;
                bannerView.OnAdLoaded += HandleOnAdLoaded;
            }
            AdRequest request = null;
            if (PlayerPrefs.GetInt("NPA", -1) == 1) {
                request = new AdRequest.Builder().AddExtra("npa", "1").Build();
            } else {
                request = new AdRequest.Builder().Build();
            }
            bannerView.LoadAd(request);
        }
    }

    /// <summary>
    /// A banner opening while the menu is up is hidden again.
    /// </summary>
    void HandleOnAdOpening(object sender, EventArgs e) {
        if (menuPanel.activeSelf) {
            this.HideBanner();
        }
    }

    /// <summary>
    /// On the first load, hideOfflineAdsTime still lies in the future, so a handover is scheduled.
    /// The online banner stays hidden, the offline one hides 3.2 s later, and LateUpdate shows the
    /// online one at 4 s. On later loads the offline banner is simply hidden. Layout then uses the
    /// real banner height.
    /// </summary>
    public void HandleOnAdLoaded(object sender, EventArgs args) {
        useOfflineAds = false;

        if (hideOfflineAdsTime > Time.time) {
            offlineHided = false;
            onlineShowed = false;
            hideOfflineAdsTime = Time.time + 3.2f;
            startShowAdsTime = Time.time + 4f;
            if (bannerView != null) {
                bannerView.Hide();
            }
        } else {
            offlineAds.HideBanner();
        }
        SetOffsetMin();

        if (menuPanel.activeSelf) {
            this.HideBanner();
        }
    }

    /// <summary>
    /// Falls back to the offline banner, sized with the same computed height as SetOffsetMin so the
    /// tab view's bottom inset matches.
    /// </summary>
    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args) {
        if (bannerView != null) {
            bannerView.Hide();
        }
        useOfflineAds = true;

        float scale = canvas.GetComponent<RectTransform>().localScale.y;

        offlineAds.ShowBanner((int) (CalculateBannerHeight()/scale), GetAdPosition());
    }

    public void UnlockAll() {
        foreach (var part in layersDictionary.Values) {
            part.UnlockAll();
        }
        tabViewController.tableViewController.OnAllUnlocked();
    }

    /// <summary>
    /// Unknown attributes are ignored, and z defaults to -1. bool.Parse and int.Parse throw on
    /// malformed values. A tag makes the layer colorize, so layers with the same tag share a color;
    /// without a tag the file name serves as the tag. multiselect always implies nullable.
    /// </summary>
    private Layer ParseLayer(XmlNode part) {
        string file = string.Empty;
        string tag = string.Empty;
        int z = -1;
        bool multiselect = false;
        bool colorize = false;
        bool colorizeManager = false;
        bool nullable = false;
        foreach (XmlAttribute a in part.Attributes) {
            switch (a.Name) {
                case "file":
                    file = a.Value;
                    break;
                case "z":
                    z = int.Parse(a.Value);
                    break;
                case "tag":
                    tag = a.Value;
                    break;
                case "nullable":
                    nullable = bool.Parse(a.Value);
                    break;
                case "multiselect":
                    multiselect = bool.Parse(a.Value);
                    break;
                case "colorize":
                    colorize = bool.Parse(a.Value);
                    colorizeManager = colorize;
                    break;
                default:
                    break;
            }
        }
        if (tag == string.Empty) {
            tag = file;
        } else {
            colorize = true;
        }
        if (multiselect) {
            nullable = true;
        }

        Layer layer = new Layer(file, z, tag, multiselect, nullable, colorize, colorizeManager, spriteTemplate);
        layer.SetColor(Color.white);
        return layer;
    }

    /// <summary>
    /// Used as the tab-change callback. An unknown title throws KeyNotFoundException.
    /// </summary>
    public void changeLayer (string layer) {
        currentLayer = layersDictionary [layer];
    }

    public void changeColor (Color c) {
        if (currentLayer != null) {
            this.changeColor (currentLayer.GetTag (), c);
        }
    }

    /// <summary>
    /// The tag and color are passed to every layer, not only the current one.
    /// </summary>
    public void changeColor (string tag, Color c) {
        foreach (KeyValuePair<string, Layer> entry in layersDictionary) {
            entry.Value.SetColor (tag, c);
        }
    }

    /// <summary>
    /// On background, cell 0 opens the image picker and every other cell maps to index - 1. The
    /// index is checked against the stored unlock count. With 3 unlocked, indexes 0 to 2 are
    /// applied and 3 or higher opens the unlock panel.
    /// </summary>
    public void ChangePart (int index) {
        string unlockKey = "unlocks-" + currentLayer.GetTitle();
        int unlocked = PlayerPrefs.GetInt(unlockKey, 0);
        if (currentLayer.GetTitle().Equals("background") && index == 0) {
            NPBinding.UI.SetPopoverPointAtLastTouchPosition();
            NPBinding.MediaLibrary.PickImage(eImageSource.BOTH, 1f, CustomBackgroundSelected);
        } else {
            if (currentLayer.GetTitle().Equals("background")) {
                index--;
            }
            if (index < unlocked) {
                currentLayer.SetPart(index);
            } else {
                UnlockPanel.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Each nullable layer is shown with a 50% chance, and others are always shown. A visible layer
    /// gets a random part in [0, Size()), since the integer Range excludes its maximum. A
    /// colorizable layer gets a random opaque color, applied to everything sharing its tag.
    /// </summary>
    public void RandomAvatar () {
        this.ShowInterstitial ();

        ClearAvatar ();
        foreach (Layer layer in layersDictionary.Values) {

            if (layer.isNullable ()) {
                if (UnityEngine.Random.Range (0f, 1f) <= 0.5f) {
                    layer.ChangeVisible (true);
                } else {
                    layer.ChangeVisible (false);
                }
            } else {
                layer.ChangeVisible (true);
            }
            if (layer.isVisible ()) {
                layer.SetPart (UnityEngine.Random.Range (0, layer.Size ()));
                if (layer.isColorize ()) {
                    this.changeColor (layer.GetTag (), new Color (UnityEngine.Random.Range (0f, 1f), UnityEngine.Random.Range (0f, 1f), UnityEngine.Random.Range (0f, 1f), 1));
                }
            }
        }
        menuPanel.SetActive(false);
        tabViewController.updateSelected();
    }

    /// <summary>
    /// Unlike ResetAvatar, this leaves the menu panel as it is. LoadAvatar calls it before a manual
    /// load.
    /// </summary>
    public void ClearAvatar () {
        foreach (var layer in layersDictionary.Values) {
            layer.Clear ();
            Debug.Log (layer.ToString () + " reseted");
        }
        Resources.UnloadUnusedAssets ();
        tabViewController.updateSelected();
    }
    public void ResetLayer() {
        currentLayer.Reset();
        Resources.UnloadUnusedAssets();
        menuPanel.SetActive(false);
        tabViewController.updateSelected();
    }

    public void ResetAvatar () {
        foreach (var layer in layersDictionary.Values) {
            layer.Reset ();
            Debug.Log (layer.ToString () + " cleared");
        }
        Resources.UnloadUnusedAssets ();
        menuPanel.SetActive(false);
        tabViewController.updateSelected();
    }

    /// <summary>
    /// An empty name means the autosave file. The output looks like {"parts" : [{"title" : t,
    /// "parts" : [indexes]}], "colors" : [{"tag" : g, "color" : [r, g, b, a]}]}, and titles and
    /// tags are written as-is, without escaping.
    /// </summary>
    public void SaveAvatar (string fileToSave) {
        bool autosave = false;
        if (fileToSave == string.Empty) {
            autosave = true;
        }
        if (autosave) {
            fileToSave = "autoSave";
        }
        StringBuilder json = new StringBuilder ();
        json.Append ("{\n");
        json.Append ("\"parts\" : [");
        bool first = true;
        Dictionary<string, Color> colors = new Dictionary<string, Color> ();
        foreach (var layer in layersDictionary.Values) {
            if (layer.isVisible ()) {
                if (first) {
                    first = false;
                } else {
                    json.Append (",");
                }
                json.Append ("\n{\"title\" : \"" + layer.GetTitle () + "\", \"parts\" : [" + this.PrintArray (layer.GetCurrentParts ()) + "]}");
            }

            // The int.MinValue part on background marks a picked image, and its texture is written
            // beside the save as <name>_bg.bg.
            if (layer.GetTitle () == "background" && layer.GetCurrentParts ().Length > 0 && layer.GetCurrentParts ()[0] == int.MinValue && layer.GetCustomImage().texture != null) {
                string path = Path.Combine (Application.persistentDataPath, fileToSave + "_bg.bg");
                TransparencyCapture.SaveTexture (path, layer.GetCustomImage().texture);
            }
            Debug.Log (layer.GetTitle () + " - " + layer.isVisible () + " " + this.PrintArray (layer.GetCurrentParts ()));
        }
        // One color per tag. When several leaves share a tag, the last one in z order wins.
        foreach (var part in loadedParts) {
            if (part.isColorize ()) {
                colors[part.GetTag ()] = part.GetColor ();
            }
        }
        json.Append ("\n],\n");
        json.Append ("\"colors\" : [");
        first = true;
        foreach (KeyValuePair<string, Color> entry in colors) {
            if (first) {
                first = false;
            } else {
                json.Append (",");
            }
            json.Append ("\n{\"tag\" : \"" + entry.Key + "\", \"color\" : " + this.ColorToArray (entry.Value) + "}");
        }
        json.Append ("\n]");
        json.Append ("\n}");

        fileToSave = Path.Combine (Application.persistentDataPath, fileToSave);
        File.WriteAllText (fileToSave + ".avatar", json.ToString ());

        // Only manual saves take a preview screenshot and show a toast, so the autosave from
        // OnDestroy and the image picker stays silent.
        if (!autosave) {
            StartCoroutine (SaveAvatarImage (fileToSave + ".avatarPreview"));
            NPBinding.UI.ShowToast (Local.getInstance ().getText (Keys.avatarsaved), eToastMessageLength.LONG);
        }
        Debug.Log ("Avatar Saved");
    }

    /// <summary>
    /// The buttons are hidden and the end of frame is awaited so ReadPixels reads a finished frame
    /// without them. The capture is a square of the short side. Landscape takes the rightmost
    /// square, and portrait takes the top one because ReadPixels counts y from the bottom. For
    /// example, 1080x1920 reads (0, 840, 1080, 1080), which is then scaled to 216x216.
    /// </summary>
    private IEnumerator SaveAvatarImage (string path) {
        menuButton.SetActive (false);
        shareButton.SetActive (false);
        yield return new WaitForEndOfFrame(); //Wait for GPU Render to complete

        Texture2D tex;
        int width = Screen.width;
        int height = Screen.height;
        if (width > height) {
            tex = new Texture2D (height, height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(width - height, 0, height, height), 0, 0);
        } else {
            tex = new Texture2D (width, width, TextureFormat.RGB24, false); //Create a new texture and read the image
            tex.ReadPixels (new Rect (0, height - width, width, width), 0, 0);
        }
        menuButton.SetActive (true);
        shareButton.SetActive (true);

        TextureScale.Bilinear(tex, tex.width / 5, tex.height / 5);
        tex.Apply ();

        yield return new WaitForEndOfFrame ();

        byte[] bytes = tex.EncodeToPNG ();
        
        yield return new WaitForEndOfFrame();



        File.WriteAllBytes (path, bytes);
        Destroy (tex);
    }

    /// <summary>
    /// Autosaves on teardown so the next Start can restore the avatar.
    /// </summary>
    void OnDestroy()  {
        SaveAvatar(string.Empty);
    }

    public void LoadAvatar (bool manual, string file) {
        if (manual) {
            ClearAvatar ();
        }

        StringBuilder sb = new StringBuilder ();
        if (File.Exists (Path.Combine (Application.persistentDataPath, file + ".avatar"))) {
            using (StreamReader sr = new StreamReader (Path.Combine (Application.persistentDataPath, file + ".avatar"))) {
                string line;
                while ((line = sr.ReadLine ()) != null) {
                    sb.AppendLine (line);
                }
            }
            SimpleJSON.JSONNode json = SimpleJSON.JSON.Parse (sb.ToString ());
            foreach (SimpleJSON.JSONNode part in json["parts"].Children) {
                if (layersDictionary.ContainsKey ((string)part["title"])) {
                    SimpleJSON.JSONArray pn = part["parts"].AsArray;
                    foreach (SimpleJSON.JSONNode v in pn) {
                        if (part["title"].Value.Equals ("background") && v.AsInt == int.MinValue) {
                            string path = Path.Combine (Application.persistentDataPath, file + "_bg.bg");
                            Debug.Log(path);
                            if (File.Exists (path)) {
                                byte[] filedata = File.ReadAllBytes (path);
                                // The 2x2 size is only initial; LoadImage resizes the texture to
                                // the decoded image.
                                Texture2D tex = new Texture2D (2, 2, TextureFormat.RGB24, false);
                                tex.LoadImage (filedata);
                                tex.name = Path.GetFileNameWithoutExtension (path);
                                layersDictionary[(string)part["title"]].SetCustomImage(tex);
                            }
                        } else {
                            layersDictionary[(string)part["title"]].SetPart(v.AsInt);
                        }
                    }
                }
            }
            // Each color array is read as r, g, b, a and applied by tag to every layer.
            foreach (SimpleJSON.JSONNode part in json["colors"].Children) {
                Color c = new Color ();
                SimpleJSON.JSONArray pn = part["color"].AsArray;
                c.r = pn[0].AsFloat;
                c.g = pn[1].AsFloat;
                c.b = pn[2].AsFloat;
                c.a = pn[3].AsFloat;
                this.changeColor ((string)part["tag"], c);
            }
            if (manual) {
                NPBinding.UI.ShowToast(Local.getInstance().getText(Keys.avatarloaded), eToastMessageLength.LONG);
            }
            tabViewController.updateSelected();
        }
    }

    /// <summary>
    /// InvariantCulture keeps the decimal separator a period so the JSON stays parseable on any
    /// locale; white gives "[1, 1, 1, 1]".
    /// </summary>
    private string ColorToArray (Color c) {
        return string.Format (CultureInfo.InvariantCulture, "[{0}, {1}, {2}, {3}]", c.r, c.g, c.b, c.a);
    }

    /// <summary>
    /// x is the fraction done and scales the bar horizontally. Any value of 1 or more hides the
    /// exporter overlay.
    /// </summary>
    public void UpdateProgress (float x) {
        if (x >= 1) {
            exporter.SetActive (false);
        } else {
            exporter.SetActive (true);
        }

        TransformProgressBar.localScale = new Vector3 (x, 1, 1);
    }

    /// <summary>
    /// Joins with ", ", so {2, 5} gives "2, 5" and an empty array gives "". Invariant formatting
    /// keeps the digits plain.
    /// </summary>
    public string PrintArray(int[] array) {
        string result = string.Empty;
        bool first = true;
        foreach (int i in array) {
            if (first) {
                first = false;
            } else {
                result = result + ", ";
            }
            result = result + i.ToString (CultureInfo.InvariantCulture);
        }
        return result;
    }

    /// <summary>
    /// Gets the z-sorted leaf list so the capture can work with the layers in draw order.
    /// </summary>
    public void ExportAvatar () {
        StartCoroutine (TransparencyCapture.Screenshot (this, canvas, Camera.main, loadedParts, false));
    }

    public void ShareAvatar () {
        StartCoroutine (TransparencyCapture.Share (this, canvas, Camera.main, loadedParts));
    }

    /// <summary>
    /// Mirrors ChangePart's shift for background: cell 0 asks about the int.MinValue custom-image
    /// marker, and cell n asks about part n - 1.
    /// </summary>
    public bool IsSelectedPart (int index) {
        if (currentLayer != null) {
            if (currentLayer.GetTitle().Equals("background")) {
                if (index == 0) {
                    return currentLayer.IsSelected(int.MinValue);
                } else {
                    return currentLayer.IsSelected(index - 1);
                }
            } else {
                return currentLayer.IsSelected(index);
            }
        } else {
            return false;
        }
    }

    /// <summary>
    /// The flag is set on every platform, but requests are made only on Android and iPhone.
    /// </summary>
    public void StartAds() {
        startAds = true;
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
            RequestBanner(GetAdPosition());
            RequestInterstitial();
        }
    }

    private void LateUpdate () {
        if (startAds) {
            // Each timed step fires once per handover because of its flag; the online show waits
            // until a BannerView exists.
            if (Time.time >= hideOfflineAdsTime && !offlineHided) {
                offlineHided = true;
                offlineAds.HideBanner();
            }
            if (Time.time >= startShowAdsTime && !onlineShowed) {
                if (bannerView != null) {
                    onlineShowed = true;
                    bannerView.Show();
                }
            }
        }
        // In landscape, the tab view's right edge is inset by the short side in canvas units,
        // leaving a square on the right. In portrait, anchorMax.y is 1 - small/big, so at
        // 1080x1920 the tab view fills the bottom 43.75% and the square sits above it.
        if (oldResolution.x != Screen.width || oldResolution.y != Screen.height) {
            oldResolution = new Vector2(Screen.width, Screen.height);
            float scale = canvas.GetComponent<RectTransform>().localScale.y;
            float small = Screen.width;
            float big = Screen.height;
            if (Screen.width > Screen.height) {
                small = Screen.height;
                big = Screen.width;
            }
            float sizeBest = (small < big) ? small : big;
            if (Screen.width > Screen.height) {
                tabViewTransform.anchorMax = new Vector2(1, 1);
                tabViewTransform.offsetMax = new Vector2(-sizeBest / scale, tabViewTransform.offsetMax.y);
                tabViewController.UpdateTab(2);
            } else {
                tabViewTransform.anchorMax = new Vector2(1, 1 - small / big);
                tabViewTransform.offsetMax = new Vector2(0, tabViewTransform.offsetMax.y);
                tabViewController.UpdateTab(4);
            }

            // The banner is rebuilt at the new position. Offline mode covers the gap, and the
            // reset times let the next HandleOnAdLoaded schedule a fresh handover.
            if (startAds) {
                if (bannerView != null) {
                    bannerView.Hide();
                    bannerView.Destroy();
                    bannerView = null;
                }
                useOfflineAds = true;

                hideOfflineAdsTime = float.MaxValue;
                startShowAdsTime = float.MaxValue;

                RequestBanner(GetAdPosition());
                if (menuPanel.activeSelf) {
                    HideBanner();
                }
            }

            SetOffsetMin();
        }
    }

    /// <summary>
    /// Landscape puts the banner bottom-left, under the tab view rather than the avatar square.
    /// </summary>
    private AdPosition GetAdPosition() {
        if (Screen.width > Screen.height) {
            return AdPosition.BottomLeft;
        } else {
            return AdPosition.Bottom;
        }
    }

    /// <summary>
    /// Reserves space at the bottom of the tab view for the banner. It uses the live online banner
    /// height when that banner is in use, and otherwise the computed height, both in canvas units.
    /// </summary>
    private void SetOffsetMin() {
        float scale = canvas.GetComponent<RectTransform>().localScale.y;

        if (bannerView != null && !useOfflineAds) {
            tabViewTransform.offsetMin = new Vector2(tabViewTransform.offsetMin.x, bannerView.GetHeightInPixels() / scale);
        } else {
            tabViewTransform.offsetMin = new Vector2(tabViewTransform.offsetMin.x, CalculateBannerHeight() / scale);
        }
    }
}
