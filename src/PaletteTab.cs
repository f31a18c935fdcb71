using uCPf;

/// <summary>
/// Shows the colour picker set to the colour of its layer. The picker's change event reaches
/// Layers.changeColor, which colours every layer with the open layer's tag.
/// </summary>
public class PaletteTab : Tab {
    private Layer root;
    private ColorPicker picker;

    public PaletteTab(string _title, UnityEngine.Sprite _icon, Layer _root, ColorPicker _picker) : base(_title, _icon) {
        root = _root;
        picker = _picker;
    }

    public override void Open(TabViewController view) {
        picker.gameObject.SetActive(true);
        picker.color = root.GetColor();
    }

    public override void Close(TabViewController view) {
        picker.gameObject.SetActive(false);
    }
}
