// Stand-in for the VoxelBusters native plugins (VoxelBusters.NativePlugins): the device's own UI is not
// rebuilt. Toasts and shares are printed; the photo picker hands over the image file that the host
// names next, or reports a cancelled pick with no image when none is named or it cannot be read.
using System;
using System.IO;
using UnityEngine;

namespace VoxelBusters.NativePlugins {
    public enum eToastMessageLength { SHORT, LONG }
    public enum eImageSource { ALBUM, CAMERA, BOTH }
    public enum ePickImageFinishReason { CANCELLED, SELECTED, FAILED }

    public static class NPBinding {
        public static readonly UIStub UI = new UIStub ();
        public static readonly MediaLibraryStub MediaLibrary = new MediaLibraryStub ();
        public static readonly SharingStub Sharing = new SharingStub ();
    }

    public class UIStub {
        public void ShowToast (string message, eToastMessageLength length) {
            Console.WriteLine ("[toast] " + message);
        }

        public void SetPopoverPointAtLastTouchPosition () { }
    }

    public class MediaLibraryStub {
        public delegate void PickImageCompletion (ePickImageFinishReason reason, Texture2D image);

        /// <summary>The file that the next pick hands over; set by the host.</summary>
        public string nextPick;

        public void PickImage (eImageSource source, float scaleFactor, PickImageCompletion onCompletion) {
            Texture2D image = new Texture2D (2, 2);
            try {
                image.LoadImage (File.ReadAllBytes (nextPick));
            } catch (Exception) {
                image = null;
            }
            nextPick = null;
            onCompletion (image ? ePickImageFinishReason.SELECTED : ePickImageFinishReason.CANCELLED, image);
        }
    }

    public class SharingStub {
        public void ShareImageAtPath (string message, string imagePath) {
            Console.WriteLine ("[share sheet] " + message + " " + imagePath);
        }
    }
}
