using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The grid of the open grid tab: one cell per preview, made from cellTemplate, whose children "lock"
/// and "selected" mark a locked and a highlighted cell. Cells at or past the layer's unlock count
/// ("unlocks-{title}") are locked; on the background, cell 0 is the photo picker and cell n shows part
/// n - 1.
/// </summary>
public class TableViewController : MonoBehaviour {
    public Button cellTemplate;
    public Action<int> cellClick;
    public Func<int, bool> isSelected;

    private List<Button> cells = new List<Button>();
    private string title;
    private Sprite[] previews = new Sprite[0];
    private int columns = 4;

    public void Show(string _title, Sprite[] _previews) {
        title = _title;
        previews = _previews;
        gameObject.SetActive(true);
        Reload();
    }

    public void OnAllUnlocked() {
        Reload();
    }

    /// <summary>
    /// Makes the cells again, so that the locks follow the stored unlock count.
    /// </summary>
    public void Reload() {
        foreach (Button cell in cells) {
            Destroy(cell.gameObject);
        }
        cells.Clear();

        int unlocked = PlayerPrefs.GetInt("unlocks-" + title, 0);
        int shift = title == "background" ? 1 : 0;
        for (int i = 0; i < previews.Length; i++) {
            int index = i;
            Button cell = Instantiate(cellTemplate);
            cell.name = "cell_" + i;
            cell.GetComponent<Image>().sprite = previews[i];
            cell.transform.SetParent(transform, false);
            cell.transform.Find("lock").gameObject.SetActive(i >= shift && i - shift >= unlocked);
            cell.onClick.AddListener(() => {
                cellClick(index);
                UpdateSelected();
            });
            cells.Add(cell);
        }
        SetColumns(columns);
        UpdateSelected();
    }

    public void SetColumns(int _columns) {
        columns = _columns;
        float side = cellTemplate.GetComponent<RectTransform>().sizeDelta.x;
        for (int i = 0; i < cells.Count; i++) {
            cells[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(i % columns * side, -(i / columns) * side);
        }
    }

    public void UpdateSelected() {
        for (int i = 0; i < cells.Count; i++) {
            cells[i].transform.Find("selected").gameObject.SetActive(isSelected(i));
        }
    }
}
