using UnityEngine;

/// <summary>
/// A tab of the tab view: the title of its layer and the icon of its button. Open shows what the tab
/// holds, Close hides it again.
/// </summary>
public abstract class Tab {
    protected string title;
    protected Sprite icon;

    protected Tab(string _title, Sprite _icon) {
        title = _title;
        icon = _icon;
    }

    public string GetTitle() {
        return title;
    }

    public Sprite GetIcon() {
        return icon;
    }

    public abstract void Open(TabViewController view);

    public abstract void Close(TabViewController view);
}
