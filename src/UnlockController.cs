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
        string uckey = "unlocks-" + layer.GetTitle();
        PlayerPrefs.SetInt(uckey, Math.Min(PlayerPrefs.GetInt(uckey, 0) + 1, layer.Size()));
        Layers.tabViewController.tableViewController.Reload();
        Layers.UnlockPanel.SetActive(false);
        NPBinding.UI.ShowToast(Local.getInstance().getText(Keys.partunlocked), eToastMessageLength.LONG);
    }

    public void OnFailUnlock() {
        NPBinding.UI.ShowToast(Local.getInstance().getText(Keys.gamelost), eToastMessageLength.LONG);
    }
}
