// Stand-in for the uCPf colour picker control (uCPf.ColorPicker): holds a colour and raises its change
// event when the colour is set; nothing is drawn.
using System;
using UnityEngine;

namespace uCPf {
    public class ColorPicker : MonoBehaviour {
        private Color current = Color.white;

        public event Action<Color> onValueChanged;

        public Color color {
            get => current;
            set {
                current = value;
                onValueChanged?.Invoke (value);
            }
        }
    }
}
