using System;
using UnityEngine;
using VoxelBusters.NativePlugins;

/// <summary>
/// Ends the memory game: a win unlocks the next locked part of the open layer, a loss unlocks nothing.
/// </summary>
public class UnlockController : MonoBehaviour {
    public Layers Layers;

    public void OnSuccessUnlock() {
        Layer layer = Layers.layersDictionary[Layers.tabViewController.GetCurrentTab().GetTitle()];
        string unlockKey = "unlocks-" + layer.GetTitle();
        PlayerPrefs.SetInt(unlockKey, Math.Min(PlayerPrefs.GetInt(unlockKey, 0) + 1, layer.Size()));
        Layers.tabViewController.tableViewController.Reload();
        Layers.UnlockPanel.SetActive(false);
        NPBinding.UI.ShowToast(Local.getInstance().getText(Keys.partunlocked), eToastMessageLength.LONG);
    }

    public void OnFailUnlock() {
        NPBinding.UI.ShowToast(Local.getInstance().getText(Keys.gamelost), eToastMessageLength.LONG);
    }
}
