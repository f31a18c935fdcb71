using GoogleMobileAds.Api;
using UnityEngine;

/// <summary>
/// The app's own banner, shown while no online banner is loaded: at the bottom of the screen, left
/// aligned for BottomLeft and centred otherwise, with the height given in canvas units.
/// </summary>
public class OfflineAds : MonoBehaviour {
    public RectTransform banner;

    public void ShowBanner(int height, AdPosition position) {
        float x = position == AdPosition.BottomLeft ? 0 : 0.5f;
        banner.anchorMin = new Vector2(x, 0);
        banner.anchorMax = new Vector2(x, 0);
        banner.sizeDelta = new Vector2(banner.sizeDelta.x, height);
        banner.gameObject.SetActive(true);
    }

    public void HideBanner() {
        banner.gameObject.SetActive(false);
    }
}
