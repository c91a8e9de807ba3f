/*
 * Shows a fixed-size dialog listing items from a caller-supplied source in a single-select grid.
 * Choose (button or double-click) passes the selected item object to onItemChosen. Delete (button
 * or Delete key) passes it to onItemDeleted. Each callback is followed by a full reload from
 * itemSource, so changes the caller made show at once, and the dialog stays open. Only the Cancel
 * button closes it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using App;
using App.Hosting;

namespace Charting
{
    public class ItemPickerDialog : Form
    {
        /// <summary>
        /// The one grid shared by the reload closure and every input handler below.
        /// </summary>
        private readonly ReportGrid grid;

        public ItemPickerDialog(string title, ColumnSpec[] columns, Func<List<KeyValuePair<object, string[]>>> itemSource, Action<object> onItemChosen, Action<object> onItemDeleted)
        {
            this.Text = Translations.Translate(title);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 320);
            Font = new System.Drawing.Font(Resources.StringTable.GetString13(), 9);

            // The grid's name is the prefix joined with the untranslated title.
            grid = ReportGrid.Build(Resources.StringTable.Ur() + title, columns);
            grid.Dock = DockStyle.None;
            grid.Bounds = new Rectangle(10, 10, 400, 300);
            grid.BorderStyle = BorderStyle.FixedSingle;
            grid.MultiSelect = false;

            // Clears and rebuilds every row from a fresh itemSource call. Each pair's string array
            // is passed as the row cells and its key alongside. The handlers read that object back
            // through the row's Tag. BeginUpdate/EndUpdate batch the redraw.
            Action reload = () =>
            {
                grid.BeginUpdate();
                grid.Items.Clear();
                foreach (var item in itemSource())
                {
                    grid.AddRow(item.Value, item.Key);
                }
                grid.EndUpdate();
            };

            // Yields null when nothing is selected. With MultiSelect off, at most one row is ever
            // selected.
            Func<object> getSelected = () => grid.SelectedItems.Count > 0 ? grid.SelectedItems[0].Tag : null;

            var chooseButton = new Button
            {
                Text = Translations.Translate(Resources.StringTable.US()),
                Bounds = new Rectangle(420, 10, 90, 26)
            };

            // Clicking with no selection does nothing. No callback runs and no reload happens.
            chooseButton.Click += (sender, args) =>
            {
                var selected = getSelected();
                if (selected != null)
                {
                    onItemChosen(selected);
                    reload();
                }
            };

            var deleteButton = new Button
            {
                Text = Translations.Translate(Resources.StringTable.Fl()),
                Bounds = new Rectangle(420, 42, 90, 26)
            };
            deleteButton.Click += (sender, args) =>
            {
                var selected = getSelected();
                if (selected != null)
                {
                    onItemDeleted(selected);
                    reload();
                }
            };

            // DialogResult.Cancel closes a modally shown form. Setting it as CancelButton below
            // also maps Escape to it.
            var cancelButton = new Button() { Text = Translations.Translate(Resources.StringTable.GetString12()), Bounds = new Rectangle(420, 284, 90, 26), DialogResult = DialogResult.Cancel };

            grid.DoubleClick += (sender, args) =>
            {
                var selected = getSelected();
                if (selected != null)
                {
                    onItemChosen(selected);
                    reload();
                }
            };

            // Mirrors the delete button for keyboard use. Other keys are ignored.
            grid.KeyDown += (sender, args) =>
            {
                if (args.KeyCode == Keys.Delete)
                {
                    var selected = getSelected();
                    if (selected != null)
                    {
                        onItemDeleted(selected);
                        reload();
                    }
                }
            };

            Controls.AddRange(new Control[] { grid, chooseButton, deleteButton, cancelButton });
            CancelButton = cancelButton;
            // The first fill waits for Load, so itemSource is not called until the dialog is
            // shown.
            Load += (sender, args) =>
            {
                reload();
            };
        }
    }
}
