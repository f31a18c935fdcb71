/*
 * Drives the avatar app end to end through the Scene base class. Each test calls Start, sometimes
 * with a culture name and files to place first, then feeds Do commands in order: clicks, waits,
 * photo picks, colours, screen sizes and direct Layers calls. It then checks the layers,
 * PlayerPrefs, written files and the console Output. Cells belong to whichever tab an earlier
 * click opened, so the order of the commands matters. Waits let game time pass in the fixed 0.02 s
 * frames of the Engine stub, which lets coroutines, saves and timed ad hand-overs finish before
 * the checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One test for each job of JOBS.md, driven as the player drives it.</summary>
public class JobTests : Scene {
    /// <summary>
    /// The first argument is a culture name, empty here. The rest come in file name and content
    /// pairs: the PlayerPrefs.txt line uses the key=value form that the PlayerPrefs stub reads, and
    /// the autosave puts body part 2 in green.
    /// </summary>
    [Fact]
    public void StartUpReadsTheDataAndRestoresTheAutosave() {
        Start("", "PlayerPrefs.txt", "unlocks-body=3",
            "autoSave.avatar", "{\"parts\": [{\"title\": \"body\", \"parts\": [2]}], \"colors\": [{\"tag\": \"body\", \"color\": [0, 1, 0, 1]}]}");

        Assert.Equal(new[] { 1, 12, -4 }, Layers.paddings["accessory_1"]);
        Assert.Equal(new[] { "background", "body", "hair", "accessory" }, layers.layersDictionary.Keys);
        Assert.Equal(new[] { "hair_back", "hair_front" }, layers.layersDictionary["hair"].GetChilds().Select(l => l.GetTitle()));
        Assert.Equal(5, layers.layersDictionary["accessory"].Size());
        // unlocks-accessory is absent from the file and comes out as 2, while the saved
        // unlocks-body keeps its 3, so start-up fills in missing counts without overwriting stored
        // ones.
        Assert.Equal(2, PlayerPrefs.GetInt("unlocks-accessory", 0));
        Assert.Equal(3, PlayerPrefs.GetInt("unlocks-body", 0));
        // Six tabs for four layers: body and hair each get a second tab with a _fill icon. Later
        // tests use these, tab_2 and tab_4, to set colours.
        Assert.Equal(new[] { "icons/background", "icons/body", "icons/body_fill", "icons/hair", "icons/hair_fill", "icons/accessory" },
            Enumerable.Range(0, 6).Select(i => Object("tab_" + i).GetComponent<Image>().sprite.name));
        Transform drawn = Object("Layers").transform;
        // The drawing order differs from the layer order: hair's two children are split, with
        // hair_back below body and hair_front on top of accessory.
        Assert.Equal(new[] { "background", "hair_back", "body", "accessory", "hair_front" }, Enumerable.Range(0, drawn.childCount).Select(i => drawn.GetChild(i).name));
        Assert.Equal(new[] { 0 }, Parts("background"));
        Assert.Empty(Parts("hair"));
        // After start-up cell_0 carries the photo icon; it is the cell that a pick followed by a
        // click on cell_0 turns into an own background.
        Assert.Equal("icons/photo", Object("cell_0").GetComponent<Image>().sprite.name);
        Assert.Equal(new[] { 2 }, Parts("body"));
        // The saved colour [0, 1, 0, 1] equals Color(0, 1, 0), because alpha defaults to 1.
        Assert.Equal(new Color(0, 1, 0), layers.layersDictionary["body"].GetImage().color);
    }

    [Fact]
    public void PickingACellChangesThePart() {
        Start();
        // tab_1 opens body and tab_5 accessory; cell_1 picks part 1 in each. The accessory image
        // then moves to (-12, 4).
        Do("click tab_1", "click cell_1", "click tab_5", "click cell_1");

        Assert.Equal(new[] { 1 }, Parts("body"));
        Assert.Equal("images/body_1", Sprite("body"));
        Assert.Equal(new Vector2(-12, 4), layers.layersDictionary["accessory"].GetImage().rectTransform.anchoredPosition);
        Assert.True(Marked("cell_1", "selected"));
        Assert.False(Marked("cell_0", "selected"));
    }

    [Fact]
    public void OwnPhotoBecomesTheBackgroundAndACancelledPickFallsBack() {
        Start();
        // A 3×2 texture that was never painted encodes as a fully transparent PNG. It only has to
        // be readable as an image.
        File.WriteAllBytes(Path.Combine(data, "photo.png"), new Texture2D(3, 2).EncodeToPNG());
        Do("pick " + Path.Combine(data, "photo.png"), "click cell_0");

        Assert.Equal(new[] { int.MinValue }, Parts("background"));
        Texture2D photo = layers.layersDictionary["background"].GetCustomImage().texture;
        // The 3×2 photo comes back at 1024×1024, so an own background is scaled up rather than
        // kept at its file size.
        Assert.Equal((1024, 1024), (photo.width, photo.height));
        // int.MinValue marks an own photo; it is written into the autosave as -2147483648.
        Assert.Contains("[-2147483648]", File.ReadAllText(Path.Combine(data, "autoSave.avatar")));
        Assert.True(File.Exists(Path.Combine(data, "autoSave_bg.bg")));
        Assert.True(Marked("cell_0", "selected"));

        // No file is named this time, so the picker stub reads nothing and reports a cancelled
        // pick with no image. The background then falls back to part 0 and its sprite.
        Do("click cell_0");
        Assert.Equal(new[] { 0 }, Parts("background"));
        Assert.Equal("images/background_0", Sprite("background"));
    }

    [Fact]
    public void ColourReachesEveryLayerOfTheTag() {
        Start();
        // tab_3 picks hair 1, then the hair fill tab tab_4 hides the cell table and "color 1 0 0"
        // sets red.
        Do("click tab_3", "click cell_1", "click tab_4", "color 1 0 0");

        Assert.False(Shown("TableViewController"));
        Assert.All(layers.layersDictionary["hair"].GetChilds(), l => Assert.Equal(new Color(1, 0, 0), l.GetImage().color));
        Assert.Equal(Color.white, layers.layersDictionary["body"].GetImage().color);
    }

    [Fact]
    public void RandomAvatarPicksPartsAndColours() {
        Start();
        int asked = Count("[ads] interstitial requested");
        int hairShown = 0;
        // Each round opens the menu and then calls RandomAvatar directly, so the menu must close
        // and one interstitial must be requested per round.
        for (int i = 0; i < 40; i++) {
            Do("click MenuButton", "Layers.RandomAvatar");
            hairShown += Parts("hair").Length;
            Assert.InRange(Parts("body").Single(), 0, 3);
            Assert.False(Shown("MenuPanel"));
        }
        // Out of 40 rounds hair must show between 8 and 32 times: it is left empty in some rounds
        // and chosen in others.
        Assert.InRange(hairShown, 8, 32);
        Assert.NotEqual(Color.white, layers.layersDictionary["body"].GetColor());
        // 40 rounds add exactly 40 interstitial requests to the count taken before the loop.
        Assert.Equal(asked + 40, Count("[ads] interstitial requested"));
    }

    [Fact]
    public void ClearResetAndResetLayer() {
        Start();
        // ClearAvatar empties hair, including its child images, and whitens the colours, but body
        // keeps part 1 rather than returning to part 0.
        Do("click tab_1", "click cell_1", "click tab_3", "click cell_1", "click tab_2", "color 0 0 1", "Layers.ClearAvatar");
        Assert.Equal(new[] { 1 }, Parts("body"));
        Assert.Empty(Parts("hair"));
        Assert.Empty(layers.layersDictionary["hair"].GetChild(0).GetImages());
        Assert.Equal(Color.white, layers.layersDictionary["body"].GetImage().color);

        // ResetAvatar, unlike ClearAvatar, also sets body back to part 0.
        Do("color 0 0 1", "Layers.ResetAvatar");
        Assert.Equal(new[] { 0 }, Parts("body"));
        Assert.Equal(Color.white, layers.layersDictionary["body"].GetImage().color);

        // The last tab opened before the menu is tab_3, hair. ResetLayer empties only that layer
        // and leaves body at part 1.
        Do("click tab_1", "click cell_1", "click tab_3", "click cell_1", "click MenuButton", "Layers.ResetLayer");
        Assert.Equal(new[] { 1 }, Parts("body"));
        Assert.Empty(Parts("hair"));
        Assert.False(Shown("MenuPanel"));
    }

    [Fact]
    public void SaveWritesTheAvatarItsPreviewAndAToast() {
        Start();
        // The short wait lets the save finish writing its preview before the files are read.
        Do("click tab_1", "click cell_1", "Layers.SaveAvatar mine", "wait 0.1");

        string json = File.ReadAllText(Path.Combine(data, "mine.avatar"));
        // The JSON is written with spaces around each colon, so these exact strings must match.
        Assert.Contains("{\"title\" : \"body\", \"parts\" : [1]}", json);
        Assert.Contains("{\"tag\" : \"body\", \"color\" : [1, 1, 1, 1]}", json);
        // The preview is 216×216 pixels, so 46656 colours.
        Assert.Equal(216 * 216, Png("mine.avatarPreview").Length);
        Assert.Contains("[toast] Avatar saved", Output);

        // Quitting writes the autosave but no preview for it.
        Engine.Quit();
        Assert.True(File.Exists(Path.Combine(data, "autoSave.avatar")));
        Assert.False(File.Exists(Path.Combine(data, "autoSave.avatarPreview")));
    }

    [Fact]
    public void LoadBringsBackPartsColoursAndTheOwnPhoto() {
        // Under sv-SE the number 0.5 would print as 0,5. The colour 0 0.5 0 surviving a save and
        // load checks that the file does not depend on the culture.
        Start("sv-SE");
        File.WriteAllBytes(Path.Combine(data, "photo.png"), new Texture2D(3, 2).EncodeToPNG());
        Do("pick " + Path.Combine(data, "photo.png"), "click cell_0", "click tab_3", "click cell_1", "click tab_4", "color 0 0.5 0", "Layers.SaveAvatar mine");
        // Accessory part 0 is picked after the reset and is gone after loading, so loading
        // replaces the whole avatar rather than merging it.
        Do("Layers.ResetAvatar", "click tab_5", "click cell_0", "Layers.LoadAvatar true mine");

        Assert.Equal(new[] { int.MinValue }, Parts("background"));
        // The restored photo is named after the save, "mine" plus "_bg".
        Assert.Equal("mine_bg", layers.layersDictionary["background"].GetCustomImage().texture.name);
        Assert.Equal(new[] { 1 }, Parts("hair"));
        Assert.Equal(new Color(0, 0.5f, 0), layers.layersDictionary["hair"].GetChild(1).GetImage().color);
        Assert.Empty(Parts("accessory"));
        Assert.Contains("[toast] Avatar loaded", Output);
    }

    [Fact]
    public void ExportWritesTheLayersOnATransparentBackgroundAndShareHandsItOn() {
        Start();
        // tab_2 is the body fill tab, so green goes onto body before the export starts.
        Do("click tab_2", "color 0 1 0", "Layers.ExportAvatar");
        Assert.True(Shown("Exporter"));
        Do("wait 0.2");
        // The Exporter is shown while exporting and hidden again within 0.2 s.
        Assert.False(Shown("Exporter"));

        Color[] pixels = Png("avatar_0.png");
        Assert.Equal(64 * 64, pixels.Length);
        // pixels[0] is a corner of the 64×64 image and must be transparent. Index 32 * 64 + 32 =
        // 2080 is the centre, covered by the green body.
        Assert.Equal(0, pixels[0].a);
        Assert.Equal(new Color(0, 1, 0), pixels[32 * 64 + 32]);

        Do("Layers.ShareAvatar", "wait 0.2");
        // The share sheet stub prints message, a space, then the path. With an empty message that
        // leaves two spaces, and a second export is numbered avatar_1.png.
        Assert.Contains("[share sheet]  " + Path.Combine(data, "avatar_1.png"), Output);
    }

    [Fact]
    public void UnlockAllRemovesEveryLock() {
        Start();
        // With the accessory tab open, UnlockAll raises every count to its layer's size: accessory
        // has 5 parts, background 4. No lock is left on cells 0 to 4.
        Do("click tab_5", "Layers.UnlockAll");

        Assert.Equal(5, PlayerPrefs.GetInt("unlocks-accessory", 0));
        Assert.Equal(4, PlayerPrefs.GetInt("unlocks-background", 0));
        Assert.DoesNotContain(Enumerable.Range(0, 5), i => Marked("cell_" + i, "lock"));
    }

    [Fact]
    public void AdsFallBackOfflineAndHandOverWhenLoaded() {
        Start();
        Assert.Contains("[ads] banner requested at Bottom", Output);
        Assert.Contains("[ads] interstitial requested", Output);
        // Start-up sends both ad requests and shows an 82-unit high offline banner in their place.
        // Each click on the menu button toggles it off and on.
        Assert.Equal(82, Object("OfflineBanner").GetComponent<RectTransform>().sizeDelta.y);
        Do("click MenuButton");
        Assert.False(Shown("OfflineBanner"));
        Do("click MenuButton");
        Assert.True(Shown("OfflineBanner"));

        // Once an ad has loaded, the offline banner stays for 3 s more, is gone by 3.3 s, and the
        // real banner is only shown by 4.1 s.
        layers.HandleOnAdLoaded(null, EventArgs.Empty);
        Do("wait 3");
        Assert.True(Shown("OfflineBanner"));
        Do("wait 0.3");
        Assert.False(Shown("OfflineBanner"));
        Assert.DoesNotContain("[ads] banner shown", Output);
        Do("wait 0.8");
        Assert.Contains("[ads] banner shown", Output);
    }

    [Fact]
    public void RotationLaysTheTabViewOut() {
        Start();
        RectTransform tabView = Object("TabViewController").GetComponent<RectTransform>();
        // At the default screen the tab view fills the lower 0.4375 of the height, and cell_4 sits
        // at (0, -135).
        Assert.Equal(new Vector2(1, 0.4375f), tabView.anchorMax);
        Assert.Equal(new Vector2(0, -135), Object("cell_4").GetComponent<RectTransform>().anchoredPosition);

        // Turned to 1920×1080, the tab view takes the full height instead. cell_2 now takes the
        // (0, -135) spot that cell_4 had, so each row holds fewer cells, and the banner is
        // requested again at BottomLeft.
        Do("screen 1920 1080");
        Assert.Equal(new Vector2(1, 1), tabView.anchorMax);
        Assert.Equal(-540, tabView.offsetMax.x);
        Assert.Equal(52.5f, tabView.offsetMin.y);
        Assert.Equal(new Vector2(0, -135), Object("cell_2").GetComponent<RectTransform>().anchoredPosition);
        Assert.Contains("[ads] banner requested at BottomLeft", Output);
    }

    [Fact]
    public void GdprPanelShowsInAListedRegionUntilAnswered() {
        // With en-GB the consent panel and its button show, and no ad request of any kind goes out
        // before an answer.
        Start("en-GB");
        Assert.True(Shown("GDPRPanel"));
        Assert.True(Shown("GDPRButton"));
        Assert.DoesNotContain("[ads]", Output);

        // Setting the platform before answering makes the ads use the iOS unit ids.
        Application.platform = RuntimePlatform.IPhonePlayer;
        Do("click yes");
        Assert.Contains("[ads] banner unit YOUR_IOS_BANNER_AD_UNIT_ID", Output);
        Assert.Contains("[ads] interstitial unit YOUR_IOS_INTERSTITIAL_AD_UNIT_ID", Output);
        Assert.Equal(0, PlayerPrefs.GetInt("NPA", -1));
        Assert.False(Shown("GDPRPanel"));
        Assert.True(Shown("NextPanel"));
        // Removing \r lets the check work with either line ending. After "yes" nothing follows
        // "Bottom ", while after "no" the request carries npa=1 and NPA is stored as 1.
        Assert.Contains("[ads] banner requested at Bottom \n", Output.Replace("\r", ""));

        Do("click GDPRButton", "click privacy", "click no");
        Assert.Contains("[open url] https://example.com/privacy", Output);
        Assert.Equal(1, PlayerPrefs.GetInt("NPA", -1));
        Assert.Contains("[ads] banner requested at Bottom npa=1", Output);
    }

    [Fact]
    public void TextsAreLocalisedAndKeysGenerated() {
        Start();
        Assert.Equal("Yes", Object("yes").GetComponent<Text>().text);
        Assert.Equal("Win the memory game to unlock the next part", Object("unlockquestion").GetComponent<Text>().text);
        // A key with no translation comes back as itself.
        Assert.Equal("nosuchkey", Local.getInstance().getText("nosuchkey"));
        GameObject mesh = new GameObject("yes", typeof(TextMesh)), label = new GameObject("no", typeof(Text));
        // goArray is set after the component is created. The wait lets the texts be filled, and
        // both a TextMesh and a UI Text get the text for their object's name.
        new GameObject("Texts", typeof(LocalizationUI)).GetComponent<LocalizationUI>().goArray = new[] { mesh, label };
        Do("wait 0.1");
        Assert.Equal("Yes", mesh.GetComponent<TextMesh>().text);
        Assert.Equal("No", label.GetComponent<Text>().text);

        Do("LocalizationUI.generateKeys");
        // The loop walks up from the build output until it finds src/Keys.cs. The generated file
        // must match it exactly.
        DirectoryInfo repo = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(repo.FullName, "src", "Keys.cs"))) {
            repo = repo.Parent;
        }
        Assert.Equal(File.ReadAllText(Path.Combine(repo.FullName, "src", "Keys.cs")), File.ReadAllText(Path.Combine(data, "Keys.cs")));
    }

    [Fact]
    public void WinningTheMemoryGameUnlocksTheNextPart() {
        Start();
        // tab_5 with cell_3 opens the unlock panel for a locked accessory. The 6 s wait lets the
        // game deal its cards before they are clicked.
        Do("click tab_5", "click cell_3", "click play", "wait 6");
        MemoryGameCard[] cards = Object("MemoryGameController").GetComponent<MemoryGameController>().GameField;
        Assert.Equal(6, cards.Select(c => c.Image.sprite).Distinct().Count());
        // The 12 cards are grouped by sprite into 6 pairs, and each pair is clicked in turn with a
        // short pause to settle.
        foreach (var pair in Enumerable.Range(0, 12).GroupBy(i => cards[i].Image.sprite)) {
            Do("click card_" + pair.First(), "click card_" + pair.Last(), "wait 0.2");
        }
        Do("wait 0.6");

        // The count goes from 2 to 3, which unlocks cell_2, the next one in order. cell_3, the
        // cell that was clicked, stays locked.
        Assert.Equal(3, PlayerPrefs.GetInt("unlocks-accessory", 0));
        Assert.False(Marked("cell_2", "lock"));
        Assert.True(Marked("cell_3", "lock"));
        Assert.False(Shown("UnlockPanel"));
        Assert.False(Shown("MemoryGameController"));
        Assert.Contains("[toast] You won: the next part is unlocked", Output);
    }

    [Fact]
    public void DecorationMovesBetweenTheTwoPoints() {
        Start();
        Transform cloud = Object("Cloud").transform;
        List<float> xs = new List<float>();
        for (int i = 0; i < 120; i++) {
            Do("wait 0.1");
            xs.Add(cloud.position.x);
        }
        // Sampled every 0.1 s for 12 s, the cloud must pass x = 97 within the first 51 samples and
        // later come back below 50.
        int first = xs.FindIndex(x => x > 97);
        Assert.InRange(first, 0, 51);
        Assert.True(xs.Skip(first).Min() < 50);
    }
}
