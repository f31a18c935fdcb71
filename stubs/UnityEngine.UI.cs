// Stand-in for Unity's UI and events (UnityEngine.UI, UnityEngine.Events, UnityEngine.SceneManagement):
// the graphics only hold what they show; a Button's onClick runs its listeners when the host clicks it.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI {
    public class Graphic : Behaviour {
        public Color color = Color.white;
        public RectTransform rectTransform => (RectTransform) transform;
    }

    public class Image : Graphic {
        public Sprite sprite;

        public void SetNativeSize () {
            if (sprite) {
                rectTransform.sizeDelta = new Vector2 (sprite.rect.width, sprite.rect.height);
            }
        }
    }

    public class Text : Graphic {
        public string text;
    }

    public class Button : Behaviour {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent ();

        /// <summary>
        /// A clone here starts with no listeners at all; Unity's Instantiate keeps the listeners
        /// set in the Inspector and drops only those added by AddListener.
        /// </summary>
        internal override Component Clone (GameObject go) {
            Button b = (Button) base.Clone (go);
            b.onClick = new ButtonClickedEvent ();
            return b;
        }
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction ();

    public class UnityEvent {
        private List<UnityAction> calls = new List<UnityAction> ();

        public void AddListener (UnityAction call) {
            calls.Add (call);
        }

        public void Invoke () {
            foreach (UnityAction call in calls.ToArray ()) {
                call ();
            }
        }
    }
}

namespace UnityEngine.SceneManagement {
    public static class SceneManager { }
}
