/*
 * Builds owner-drawn report lists from column specs and custom-paints three things on top of the
 * base drawing: bold full-width rows for items whose Tag is a string (only while drawGroupRows is
 * set), centred positive or negative bars for double-tagged cells in BarColumn, and an italic
 * message over an empty list after each paint. Column widths decide what is visible, since
 * zero-width columns are skipped by every drawing path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Resources;

namespace App.Hosting
{
	#region ListView

	public class ReportGrid : SortableListView
	{
		static readonly bool drawGroupRows;
		static ReportGrid()
		{
			drawGroupRows = false;
		}
		public static new Color GridColor
		{
			get
			{
				return ThemeManager.SelectByTheme(Color.FromArgb(200, 200, 200), ThemeManager.DarkPalette.Track);
			}
		}

		/// <summary>
		/// Hidden columns are added with width 0 but keep their spec width in Tag, so that width is
		/// not lost.
		/// </summary>
		public static ReportGrid Build(string stateKey, params ColumnSpec[] sutunlar)
		{
			ReportGrid grid = new ReportGrid
			{
				Dock = DockStyle.Fill,
				StateKey = stateKey,
				GridLines = false,
				OwnerDraw = true
			};

			foreach (var sutun in sutunlar)
			{
				var col = grid.Columns.Add(Translations.Translate(sutun.Header),
					sutun.Hidden ? 0 : sutun.Width,
					sutun.AlignRight ? HorizontalAlignment.Right : HorizontalAlignment.Left);
				col.Tag = sutun.Width;
			}

			return grid;
		}
		public string EmptyMessage = StringTable.GetString18();

		/// <summary>
		/// The returned row gets the GridColor background, which OnDrawItem later uses to fill its
		/// text and cell areas.
		/// </summary>
		public ListViewItem CreateItem(string caption, string value)
		{
			ListViewItem item = base.AddGroupRow(StringTable.MB(), caption, value);
			item.BackColor = GridColor;
			return item;
		}

		protected override void OnDrawItem(DrawListViewItemEventArgs e)
		{
			base.OnDrawItem(e);

			if (!drawGroupRows || !(e.Item.Tag is string))
				return;

			ListViewItem item = e.Item;
			Graphics g = e.Graphics;
			int left, right, index;
			Rectangle textBounds;
			SolidBrush backBrush;
			Font boldFont;
			int column;
			string text;
			Rectangle cellBounds;
			SolidBrush cellBrush;

			Rectangle itemBounds = e.Bounds;
			// Text starts 3 pixels in, moved right past the small image plus 4 pixels when the
			// item has an image key.
			left = itemBounds.Left + 3;

			if (SmallImageList != null && item.ImageKey.Length > 0)
				left += SmallImageList.ImageSize.Width + 4;

			Rectangle bounds = e.Bounds;
			right = bounds.Right;

			// The row text may extend up to the first visible subitem that has text, so the
			// caption can run across empty columns.
			for (index = 1; index < item.SubItems.Count && index < Columns.Count; index++)
			{
				if (item.SubItems[index].Text.Length > 0 && Columns[index].Width > 0)
				{
					right = Math.Min(right, item.SubItems[index].Bounds.Left);
					break;
				}
			}

			// Width is at least 10, e.g. left 50 and right 45 still gives a 10-pixel area.
			textBounds = new Rectangle(left, e.Bounds.Top, Math.Max(10, right - left), e.Bounds.Height);
			backBrush = new SolidBrush(item.BackColor);

			try
			{
				g.FillRectangle(backBrush, textBounds);
			}
			finally
			{
				if (backBrush != null)
					backBrush.Dispose();
			}

			boldFont = new Font(Font, FontStyle.Bold);

			try
			{
				TextRenderer.DrawText(g, item.Text, boldFont, textBounds, item.ForeColor,
					TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter);

				for (column = 1; column < item.SubItems.Count && column < Columns.Count; column++)
				{
					text = item.SubItems[column].Text;

					if (text.Length != 0 && Columns[column].Width != 0)
					{
						cellBounds = item.SubItems[column].Bounds;
						// Cell width comes from the column rather than the subitem bounds, and the
						// 3-pixel inset below keeps text off the edges.
						cellBounds.Width = Columns[column].Width;
						cellBrush = new SolidBrush(item.BackColor);

						try
						{
							g.FillRectangle(cellBrush, cellBounds);
						}
						finally
						{
							if (cellBrush != null)
								cellBrush.Dispose();
						}

						cellBounds.Inflate(-3, 0);
						TextRenderer.DrawText(g, text, boldFont, cellBounds, item.ForeColor,
							(Columns[column].TextAlign == HorizontalAlignment.Right ? TextFormatFlags.Right : TextFormatFlags.Left) |
							TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
					}
				}
			}
			finally
			{
				if (boldFont != null)
					boldFont.Dispose();
			}
		}

		/// <summary>
		/// Set to a column index to draw bars there; the default -1 matches no column.
		/// </summary>
		public int BarColumn = -1;

		protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
		{
			base.OnDrawSubItem(e);

			if (e.ColumnIndex != BarColumn || e.Item.Tag is string || !(e.SubItem.Tag is double))
				return;

			double value = (double)e.SubItem.Tag;
			int width = Columns[e.ColumnIndex].Width;

			// Columns narrower than 10 pixels get no bar.
			if (width < 10)
				return;

			int center, barLength;
			Rectangle bar;
			SolidBrush brush;

			Rectangle bounds = e.Bounds;
			center = bounds.Left + width / 2;
			// The bar grows from the cell centre, with its magnitude clamped to 1; for width 100
			// the centre is left+50, 0.5 gives a 22-pixel blue bar to the right, and -2 gives a
			// 44-pixel red bar to the left.
			barLength = (int)(Math.Min(1d, Math.Abs(value)) * (width / 2 - 6));

			if (value >= 0d)
				bar = new Rectangle(center, e.Bounds.Top + 4, barLength, e.Bounds.Height - 8);
			else
				bar = new Rectangle(center - barLength, e.Bounds.Top + 4, barLength, e.Bounds.Height - 8);

			brush = new SolidBrush(value >= 0d ? Color.FromArgb(70, 110, 220) : Color.FromArgb(220, 70, 70));

			try
			{
				e.Graphics.FillRectangle(brush, bar);
			}
			finally
			{
				if (brush != null)
					brush.Dispose();
			}
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			// Message 15 is WM_PAINT, so the empty-list text is drawn after the base control
			// finishes painting.
			if (m.Msg == 15 && Items.Count == 0 && EmptyMessage.Length > 0)
			{
				using (Graphics g = this.CreateGraphics())
				using (Font italicFont = new Font(this.Font, FontStyle.Italic))
				{
					TextRenderer.DrawText(g, EmptyMessage, italicFont, this.ClientRectangle,
						ThemeManager.currentTheme.MutedText, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				}
			}
		}
	}

	#endregion ListView
}
