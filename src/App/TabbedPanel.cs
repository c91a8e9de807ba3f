/*
 * Hosts several page controls in one fill panel above a bottom tab strip, showing one at a time by
 * toggling Visible rather than moving controls into TabPage objects. Each page gets an integer key
 * equal to its position in pages, and the matching TabPage carries that key in Tag, through which
 * every lookup goes. Strip selection changes and SelectPage calls both end in ShowPage, which
 * records shownIndex and notifies handlers added through AddTabSelectedHandler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace App;

// Tabbed host: one visible tab, contents toggled in place. Clicking a tab is therefore
// instantaneous — no window reparenting or layout rebuild.
public class TabbedPanel : Panel
{
    /// <summary>
    /// Removed pages stay in this list, hidden, so keys of later pages never shift.
    /// </summary>
    private readonly List<Control> pages = new(); // controls, indexed by tab key
    public TabControl tabStrip = new()
    {
        Dock = DockStyle.Bottom,
        Alignment = TabAlignment.Bottom,
        Height = 24,
        SizeMode = TabSizeMode.Normal,
    };

    public Panel contentPanel = new() { Dock = DockStyle.Fill };
    /// <summary>
    /// -1 until a page is shown; compared with the selected tab's key to skip redundant ShowPage
    /// calls and duplicate notifications.
    /// </summary>
    private int shownIndex = -1;
    private Action<int>? tabSelected;

    public TabbedPanel()
    {
        // The strip is added last so it docks first and takes the bottom edge; the fill panel gets
        // the remaining space.
        Controls.Add(contentPanel);
        Controls.Add(tabStrip);
        tabStrip.SelectedIndexChanged += OnTabStripSelectedIndexChanged;
    }

    /// <summary>Add a tab whose body is <paramref name="control"/>; returns its stable key.</summary>
    public int AddPage(string text, Control control)
    {
        pages.Add(control);
        tabStrip.TabPages.Add(new TabPage(text) { Tag = pages.Count - 1 });
        control.Dock = DockStyle.Fill;
        // Only a page added to an empty strip starts visible, matching the strip's selection.
        control.Visible = tabStrip.TabPages.Count == 1;
        contentPanel.Controls.Add(control);
        return pages.Count - 1;
    }

    private TabPage? FindTabPage(int key)
    {
        foreach (TabPage tabPage in tabStrip.TabPages)
        {
            if ((int)tabPage.Tag == key) return tabPage;
        }
        return null;
    }

    public void SetPageText(int key, string text)
    {
        TabPage? tabPage = FindTabPage(key);
        if (tabPage != null) tabPage.Text = text;
    }

    public void SelectPage(int key)
    {
        TabPage? tabPage = FindTabPage(key);
        if (tabPage == null) return;
        // Re-selecting the current tab raises no change event, so the page is shown directly.
        if (tabStrip.SelectedTab == tabPage)
        {
            ShowPage(key);
            return;
        }
        tabStrip.SelectedTab = tabPage; // raises SelectedIndexChanged -> ShowPage
        if (shownIndex != key) ShowPage(key);
    }

    public bool HasPage(int key) => FindTabPage(key) != null;

    public void RemovePage(int key)
    {
        TabPage? tabPage = FindTabPage(key);
        if (tabPage == null) return;
        bool wasSelected = tabStrip.SelectedTab == tabPage;
        tabStrip.TabPages.Remove(tabPage);
        // The control stays in contentPanel and in pages; only its tab goes away.
        pages[key].Visible = false;
        if (wasSelected && tabStrip.TabPages.Count > 0)
        {
            // When the selected tab is removed, the first remaining tab becomes current.
            tabStrip.SelectedIndex = 0;
            ShowPage((int)tabStrip.TabPages[0].Tag);
        }
    }

    public int GetSelectedPageIndex() => tabStrip.SelectedTab == null ? -1 : (int)tabStrip.SelectedTab.Tag;

    /// <summary>Iterates in tab-strip (left-to-right) order.</summary>
    public IEnumerable<string> GetPageTexts()
    {
        foreach (TabPage tabPage in tabStrip.TabPages)
        {
            string text = tabPage.Text;
            yield return text;
        }
    }

    private void ShowPage(int index)
    {
        shownIndex = index;
        for (int i = 0; i < pages.Count; i++) pages[i].Visible = i == index;
        // An out-of-range index hides every page and notifies no handler.
        if (index >= 0 && index < pages.Count)
        {
            pages[index].BringToFront();
            tabSelected?.Invoke(index);
        }
    }

    /// <summary>
    /// Works for removed keys too; a key never returned by AddPage throws.
    /// </summary>
    public Control GetPageControl(int key) => pages[key];

    public void AddTabSelectedHandler(Action<int> handler) => tabSelected += handler;

    public void RemoveTabSelectedHandler(Action<int> handler) => tabSelected -= handler;

    private void OnTabStripSelectedIndexChanged(object sender, EventArgs e)
    {
        TabPage? tabPage = tabStrip.SelectedTab;
        if (tabPage != null && shownIndex != (int)tabPage.Tag) ShowPage((int)tabPage.Tag);
    }
}
