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
				return ThemeManager.SelectByTheme(Color.FromArgb(200, 200, 200), ThemeManager.DarkPalette.G);
			}
		}

		public static ReportGrid Build(string stateKey, params MenuOption[] sutunlar)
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
				var col = grid.Columns.Add(Translations.Translate(sutun.Label),
					sutun.IsDisabled ? 0 : sutun.Value,
					sutun.IsSelected ? HorizontalAlignment.Right : HorizontalAlignment.Left);
				col.Tag = sutun.Value;
			}

			return grid;
		}
		public string EmptyMessage = StringTable.GetString18();

		public ListViewItem CreateItem(string caption, string value)
		{
			// Rows created here take the theme grid color as their back color, which is what the
			// owner-drawn group rows fill with.
			ListViewItem item = base.AddGroupRow(StringTable.MB(), caption, value);
			item.BackColor = GridColor;
			return item;
		}

		protected override void OnDrawItem(DrawListViewItemEventArgs e)
		{
			base.OnDrawItem(e);

			// drawGroupRows is set to false in the static constructor and never changed here, so
			// this custom group-row drawing returns early; when enabled it applies only to items
			// whose Tag is a string.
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
			left = itemBounds.Left + 3;

			// Leaves room for the item's small image, plus a 4 px gap, only when the item has an
			// image key.
			if (SmallImageList != null && item.ImageKey.Length > 0)
				left += SmallImageList.ImageSize.Width + 4;

			Rectangle bounds = e.Bounds;
			right = bounds.Right;

			// The bold caption may run across empty or zero-width columns and stops at the first
			// sub-item that has text in a visible column.
			for (index = 1; index < item.SubItems.Count && index < Columns.Count; index++)
			{
				if (item.SubItems[index].Text.Length > 0 && Columns[index].Width > 0)
				{
					right = Math.Min(right, item.SubItems[index].Bounds.Left);
					break;
				}
			}

			// The width never goes below 10 px, even when a filled cell starts at or left of the
			// text start.
			textBounds = new Rectangle(left, e.Bounds.Top, Math.Max(10, right - left), e.Bounds.Height);
			backBrush = new SolidBrush(item.BackColor);

			try
			{
				g.FillRectangle(backBrush, textBounds);
			}
			finally
			{
				if (backBrush != null)
					((IDisposable)backBrush).Dispose();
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
						cellBounds.Width = Columns[column].Width;
						cellBrush = new SolidBrush(item.BackColor);

						try
						{
							g.FillRectangle(cellBrush, cellBounds);
						}
						finally
						{
							if (cellBrush != null)
								((IDisposable)cellBrush).Dispose();
						}

						// Text is inset 3 px on each side, after the full cell has been filled.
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
					((IDisposable)boldFont).Dispose();
			}
		}

		public int BarColumn = -1;

		protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
		{
			base.OnDrawSubItem(e);

			// Bars are drawn only for the column whose index equals BarColumn, never on group rows
			// (string Tag), and only when the sub-item Tag holds a double; the default -1 matches
			// no column.
			if (e.ColumnIndex != BarColumn || e.Item.Tag is string || !(e.SubItem.Tag is double))
				return;

			double value = (double)e.SubItem.Tag;
			int width = Columns[e.ColumnIndex].Width;

			// Below 10 px, width/2 - 6 is zero or negative and would give a zero or inverted bar.
			if (width < 10)
				return;

			int center, barLength;
			Rectangle bar;
			SolidBrush brush;

			Rectangle bounds = e.Bounds;
			center = bounds.Left + width / 2;
			// The magnitude is clamped to 1, so values outside -1..1 fill the half-width minus a 6
			// px margin. With width 100 and value 0.5: center is Left+50, barLength is 0.5*44 =
			// 22.
			barLength = (int)(Math.Min(1d, Math.Abs(value)) * (width / 2 - 6));

			// Positive values grow rightward from the column center and negative ones leftward, so
			// zero draws an empty bar at the center.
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
					((IDisposable)brush).Dispose();
			}
		}

		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			// Message 15 is WM_PAINT. The empty message is drawn over the base paint with a
			// separate Graphics, only when there are no items and the message is non-empty.
			if (m.Msg == 15 && Items.Count == 0 && EmptyMessage.Length > 0)
			{
				using (Graphics g = this.CreateGraphics())
				using (Font italicFont = new Font(this.Font, FontStyle.Italic))
				{
					TextRenderer.DrawText(g, EmptyMessage, italicFont, this.ClientRectangle,
						ThemeManager.currentTheme.b, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
				}
			}
		}
	}

	#endregion ListView
}

namespace App
{
	public class HeaderBar : Control
	{
		private Action closeHandler;

		/// <summary>
		/// Lock-free add: the combined delegate is published only if the field still holds the
		/// value it was built from; otherwise the loop retries with the newer value.
		/// </summary>
		public void AddCloseHandler(Action handler)
		{
			Action current = this.closeHandler;
			Action expected;

			do
			{
				expected = current;
				Action combined = (Action)Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref this.closeHandler, combined, expected);
			}
			while (current != expected);
		}

		/// <summary>
		/// Same retry pattern as adding; removing a handler that was never added leaves the field
		/// unchanged.
		/// </summary>
		public void RemoveCloseHandler(Action handler)
		{
			Action current = this.closeHandler;
			Action expected;

			do
			{
				expected = current;
				Action remaining = (Action)Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref this.closeHandler, remaining, expected);
			}
			while (current != expected);
		}

		public HeaderBar()
		{
			this.SetStyle(
				ControlStyles.UserPaint |
				ControlStyles.ResizeRedraw |
				ControlStyles.AllPaintingInWmPaint |
				 ControlStyles.OptimizedDoubleBuffer, true);
			this.BackColor = SystemColors.InactiveCaption;
			this.Height = 20;
			this.Dock = DockStyle.Top;
			this.Font = new Font(StringTable.GetString13(), 9f);
		}
		private Rectangle CloseButtonBounds
		{
			get
			{
				// 14x14 square 4 px from the right edge; the title rectangle stops at Width - 24
				// so the text never overlaps it.
				return new Rectangle(Width - 18, 3, 14, 14);
			}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			using (SolidBrush backBrush = new SolidBrush(this.BackColor))
			{
				e.Graphics.FillRectangle(backBrush, ClientRectangle);
			}
			TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(3, 0, Width - 24, Height), ThemeManager.currentTheme.E, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			DrawCross(e.Graphics, CloseButtonBounds);
		}
		public static void DrawCross(Graphics g, Rectangle bounds)
		{
			using (Pen pen = new Pen(ThemeManager.currentTheme.B, 1.6f))
			{
				// Anti-aliasing is turned on only for the cross and reset to Default afterwards,
				// because the Graphics is shared with the caller.
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				g.DrawLine(pen, bounds.Left + 3, bounds.Top + 3, bounds.Right - 4, bounds.Bottom - 4);
				g.DrawLine(pen, bounds.Right - 4, bounds.Top + 3, bounds.Left + 3, bounds.Bottom - 4);
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
			}
		}
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			// The handler runs only when the click is inside the cross area and at least one
			// handler is registered.
			if (CloseButtonBounds.Contains(e.Location) && closeHandler != null)
			{
				closeHandler();
			}
		}
		public void SetTitle(string title)
		{
			// Repaints only on an actual change.
			if (Text != title)
			{
				Text = title;
				Invalidate();
			}
		}
	}

	public class VerticalLabel : Control
	{
		private Action collapseHandler;

		public void AddCollapseHandler(Action handler)
		{
			Action current = this.collapseHandler;
			Action expected;

			do
			{
				expected = current;
				Action combined = (Action)Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref this.collapseHandler, combined, expected);
			}
			while (current != expected);
		}

		public void RemoveCollapseHandler(Action handler)
		{
			Action current = this.collapseHandler;
			Action expected;

			do
			{
				expected = current;
				Action remaining = (Action)Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref this.collapseHandler, remaining, expected);
			}
			while (current != expected);
		}

		public VerticalLabel()
		{
			this.SetStyle(
				ControlStyles.UserPaint |
				ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			this.BackColor = SystemColors.InactiveCaption;
			this.Width = 18;
			this.Dock = DockStyle.Left;
			this.Font = new Font(StringTable.GetString13(), 8.25f);
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			using (SolidBrush backBrush = new SolidBrush(this.BackColor))
			{
				g.FillRectangle(backBrush, ClientRectangle);
			}
			HeaderBar.DrawCross(g, new Rectangle(2, 3, 14, 14));
			System.Drawing.Drawing2D.GraphicsState state = g.Save();
			// The origin moves to the bottom-left and rotates -90°, so the text reads
			// bottom-to-top. Save/Restore undoes the transform.
			g.TranslateTransform(1f, Height - 4);
			g.RotateTransform(-90f);
			using (SolidBrush textBrush = new SolidBrush(ThemeManager.currentTheme.E))
			{
				g.DrawString(Text, Font, textBrush, 0f, 0f);
			}
			g.Restore(state);
		}
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			// The top 20 px hold the cross drawn at (2,3,14,14); a click anywhere across that band
			// collapses the panel.
			if (e.Y < 20 && collapseHandler != null)
			{
				collapseHandler();
			}
		}
	}
}
