using System;
using UnityEngine;

/// <summary>
/// Shows its previews in the table of the tab view. A pressed cell calls click with the cell index, and
/// isSelected tells which cells are highlighted.
/// </summary>
public class GridTab : Tab {
    private Action<int> click;
    private Func<int, bool> isSelected;
    private Sprite[] previews;

    public GridTab(string _title, Sprite _icon, Action<int> _click, Func<int, bool> _isSelected, Sprite[] _previews) : base(_title, _icon) {
        click = _click;
        isSelected = _isSelected;
        previews = _previews;
    }

    public override void Open(TabViewController view) {
        view.SetCellClickEvent(click);
        view.SetSelectedFunction(isSelected);
        view.tableViewController.Show(title, previews);
    }

    public override void Close(TabViewController view) {
        view.tableViewController.gameObject.SetActive(false);
    }
}
