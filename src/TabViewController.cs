using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A bar of tab buttons over the content of the open tab. Opening a tab first calls its action with the
/// tab's title, so Layers' current layer follows the open tab.
/// </summary>
public class TabViewController : MonoBehaviour {
    public TableViewController tableViewController;
    public Button tabTemplate;
    public Transform tabBar;

    private List<Tab> tabs = new List<Tab>();
    private List<Action<string>> actions = new List<Action<string>>();
    private Tab currentTab;

    public void AddTab(Tab tab, Action<string> action) {
        int index = tabs.Count;
        tabs.Add(tab);
        actions.Add(action);

        Button button = Instantiate(tabTemplate);
        button.name = "tab_" + index;
        button.GetComponent<Image>().sprite = tab.GetIcon();
        button.transform.SetParent(tabBar, false);
        button.onClick.AddListener(() => ChangeTab(index));
    }

    public void ChangeTab(int index) {
        if (currentTab != null) {
            currentTab.Close(this);
        }
        currentTab = tabs[index];
        actions[index](currentTab.GetTitle());
        currentTab.Open(this);
    }

    public Tab GetCurrentTab() {
        return currentTab;
    }

    public void SetCellClickEvent(Action<int> click) {
        tableViewController.cellClick = click;
    }

    public void SetSelectedFunction(Func<int, bool> isSelected) {
        tableViewController.isSelected = isSelected;
    }

    public void updateSelected() {
        tableViewController.UpdateSelected();
    }

    public void UpdateTab(int columns) {
        tableViewController.SetColumns(columns);
    }
}
