// Stand-in for the Google Mobile Ads plugin (GoogleMobileAds.Api): the ad service is not rebuilt. No ad
// server is reachable here, so every load reports failure through the failure event and an interstitial
// is never loaded; each ad unit, request and show or hide is printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GoogleMobileAds.Api {
    public enum AdPosition { Bottom, BottomLeft }

    public class AdSize {
        public static readonly AdSize SmartBanner = new AdSize ();
    }

    public class AdRequest {
        private Dictionary<string, string> extras;

        public override string ToString () {
            return string.Join (" ", extras.Select (e => e.Key + "=" + e.Value));
        }

        public class Builder {
            private Dictionary<string, string> extras = new Dictionary<string, string> ();

            public Builder AddExtra (string key, string value) {
                extras[key] = value;
                return this;
            }

            public AdRequest Build () {
                return new AdRequest { extras = extras };
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs { }

    public class BannerView {
        private AdPosition position;

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public BannerView (string adUnitId, AdSize size, AdPosition position) {
            this.position = position;
            Console.WriteLine ("[ads] banner unit " + adUnitId);
        }

        public void LoadAd (AdRequest request) {
            Console.WriteLine ("[ads] banner requested at " + position + " " + request);
            // This stub raises the failure event at once, inside LoadAd; the plugin raises
            // OnAdLoaded or OnAdFailedToLoad later, when the request ends.
            OnAdFailedToLoad?.Invoke (this, new AdFailedToLoadEventArgs ());
        }

        public void Show () {
            Console.WriteLine ("[ads] banner shown");
        }

        public void Hide () {
            Console.WriteLine ("[ads] banner hidden");
        }

        public void Destroy () { }

        public float GetHeightInPixels () {
            return 0;
        }
    }

    public class InterstitialAd {
        public InterstitialAd (string adUnitId) {
            Console.WriteLine ("[ads] interstitial unit " + adUnitId);
        }

        public void LoadAd (AdRequest request) {
            Console.WriteLine ("[ads] interstitial requested " + request);
        }

        public bool IsLoaded () {
            // Always false here, where the plugin gives true once an ad has loaded.
            return false;
        }

        public void Show () { }
    }
}
