/*
 * Checks the app's rules through the Scene helpers. Each test calls Start, optionally with a
 * culture and a prefs file, then drives input with Do commands such as clicks, waits and screen
 * sizes. It then checks layer parts, shown objects, component values, PlayerPrefs and the logged
 * Output text.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules, branches and error paths that the jobs rest on.</summary>
public class RuleTests : Scene {
    [Fact]
    public void SetPartSingleNullableMultiselectAndParentRules() {
        Start();
        Layer body = layers.layersDictionary["body"], hair = layers.layersDictionary["hair"], accessory = layers.layersDictionary["accessory"];
        // Body keeps a single part, and SetPart(-1) does not clear it: part 2 stays selected and
        // only one image is drawn.
        body.SetPart(2);
        body.SetPart(-1);
        Assert.Equal(new[] { 2 }, body.GetCurrentParts());
        Assert.Single(body.GetImages());

        // Choosing part 3 replaces part 1 on hair and on each of its children, and child 1 shows
        // the front sprite for part 3.
        hair.SetPart(1);
        hair.SetPart(3);
        Assert.All(hair.GetChilds().Append(hair), l => Assert.Equal(new[] { 3 }, l.GetCurrentParts()));
        Assert.Equal("images/hair_front_3", hair.GetChild(1).GetImage().sprite.name);
        // Setting the already chosen part again clears it on hair and every child, so the children
        // draw no images.
        hair.SetPart(3);
        Assert.All(hair.GetChilds().Append(hair), l => Assert.Empty(l.GetCurrentParts()));
        Assert.All(hair.GetChilds(), l => Assert.Empty(l.GetImages()));

        // Accessory keeps several parts, but after five calls only 0 to 3 remain, so the fifth
        // part is not added.
        for (int i = 0; i < 5; i++) {
            accessory.SetPart(i);
        }
        Assert.Equal(new[] { 0, 1, 2, 3 }, accessory.GetCurrentParts());
        // Choosing a selected part again removes it, leaving three parts and three images.
        accessory.SetPart(1);
        Assert.Equal(new[] { 0, 2, 3 }, accessory.GetCurrentParts());
        Assert.Equal(3, accessory.GetImages().Count);
    }

    [Fact]
    public void BackgroundCellsAreShiftedByThePhotoCellAndLockedPastTheUnlockCount() {
        Start();
        // Clicking cell_2 selects background part 1, one less than the cell index, while the
        // selected-part check reports 2.
        Do("click cell_2");
        Assert.Equal(new[] { 1 }, Parts("background"));
        Assert.True(layers.IsSelectedPart(2));
        Assert.False(layers.IsSelectedPart(1));
        Assert.False(Marked("cell_0", "lock"));
        Assert.False(Marked("cell_2", "lock"));
        Assert.True(Marked("cell_3", "lock"));

        // Cell_3 is locked, so clicking it opens UnlockPanel and leaves the background part
        // unchanged.
        Do("click cell_3");
        Assert.True(Shown("UnlockPanel"));
        Assert.Equal(new[] { 1 }, Parts("background"));
    }

    [Theory]
    [InlineData("en-GB", "NPA=0", true)]
    [InlineData("en-US", "", false)]
    public void GdprAskedBeforeOrOutsideTheListStartsAdsAtOnce(string culture, string prefs, bool listed) {
        Start(culture, "PlayerPrefs.txt", prefs);
        Assert.False(Shown("GDPRPanel"));
        Assert.True(Shown("NextPanel"));
        Assert.Equal(listed, Shown("GDPRButton"));
        Assert.Contains("[ads] banner requested at Bottom", Output);
    }

    [Theory]
    [InlineData(160, 1280, 720, 27.5f)]
    [InlineData(160, 1080, 1800, 49.5f)]
    public void BannerSpaceFollowsScreenAndDpi(float dpi, int width, int height, float reserved) {
        // At 160 dpi, a 1280x720 screen reserves 27.5 and a 1080x1800 screen reserves 49.5, and
        // the banner height is that value truncated to an int.
        Start();
        Screen.dpi = dpi;
        Do("screen " + width + " " + height);
        Assert.Equal(reserved, Object("TabViewController").GetComponent<RectTransform>().offsetMin.y);
        Assert.Equal((int) reserved, Object("OfflineBanner").GetComponent<RectTransform>().sizeDelta.y);
    }

    [Fact]
    public void MemoryGameMissesLoneCardsAndTimeUp() {
        Start();
        Do("click tab_5", "click cell_3", "click play", "wait 6");
        MemoryGameCard[] cards = Object("MemoryGameController").GetComponent<MemoryGameController>().GameField;
        // The pair built below is a mismatch, because other is the first card whose sprite differs
        // from card 0.
        int other = Array.FindIndex(cards, c => c.Image.sprite != cards[0].Image.sprite);
        Do("click card_0", "click card_" + other, "wait 0.2");
        Assert.False(cards[0].Image.gameObject.activeSelf);
        Assert.False(cards[other].Image.gameObject.activeSelf);
        Assert.True(cards[0].gameObject.activeSelf);

        // A lone face-up card still shows at 2.9 s and is hidden by 3.1 s.
        Do("click card_0", "wait 2.9");
        Assert.True(cards[0].Image.gameObject.activeSelf);
        Do("wait 0.2");
        Assert.False(cards[0].Image.gameObject.activeSelf);
        Assert.InRange(int.Parse(Object("Timer").GetComponent<Text>().text), 35, 37);

        int asked = Count("[ads] interstitial requested");
        // Running the timer out sets it to 0, keeps the accessory unlock count at 2 and requests
        // one more interstitial.
        Do("wait 34", "click card_0", "wait 3");
        Assert.Equal("0", Object("Timer").GetComponent<Text>().text);
        Assert.Equal(2, PlayerPrefs.GetInt("unlocks-accessory", 0));
        Assert.Contains("[toast] Time is up: no part unlocked this time", Output);
        Assert.Equal(asked + 1, Count("[ads] interstitial requested"));
        Assert.False(Shown("MemoryGameController"));
        Assert.True(Shown("UnlockPanel"));

        // After replaying, a click shows card 0's face again.
        Do("click play", "wait 6", "click card_0", "wait 0.2");
        Assert.True(cards[0].Image.gameObject.activeSelf);
    }
}
