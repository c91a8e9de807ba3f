/*
 * Provides two small caption controls for docked panels: a title bar across the top with a close
 * cross at its right end, and a narrow left strip with a cross at its top and the title written
 * upward. Each control keeps a delegate field that callers add to and remove from, and a click on
 * the cross area invokes it. Both draw their cross with HeaderBar.DrawCross and read theme colours
 * at paint time.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Resources;

namespace App
{
	public class HeaderBar : Control
	{
		private Action closeHandler;

		public void AddCloseHandler(Action handler)
		{
			Action current = this.closeHandler;
			Action expected;

			// This is a compare-and-swap loop. If another thread replaced the delegate between the
			// read and the exchange, CompareExchange returns that newer value and the combine is
			// retried on it, so no added handler is lost.
			do
			{
				expected = current;
				Action combined = (Action)Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref this.closeHandler, combined, expected);
			}
			while (current != expected);
		}

		public void RemoveCloseHandler(Action handler)
		{
			Action current = this.closeHandler;
			Action expected;

			do
			{
				expected = current;
				// Removing a handler that is not in the list leaves the delegate unchanged;
				// removing the last one leaves null, which the click check treats as no handler.
				Action remaining = (Action)Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref this.closeHandler, remaining, expected);
			}
			while (current != expected);
		}

		public HeaderBar()
		{
			// Every pixel is painted in OnPaint into a double buffer. ResizeRedraw repaints on
			// resize because the cross position and the title clip depend on Width.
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
				// The box is anchored to the right edge: with Width 300 it spans x 282 to 296 and
				// y 3 to 17. The title rectangle runs from x 3 to Width - 21, so it stops short of
				// the box.
				return new Rectangle(Width - 18, 3, 14, 14);
			}
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			using (SolidBrush backBrush = new SolidBrush(this.BackColor))
			{
				e.Graphics.FillRectangle(backBrush, ClientRectangle);
			}
			TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(3, 0, Width - 24, Height), ThemeManager.currentTheme.InactiveCaptionText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			DrawCross(e.Graphics, CloseButtonBounds);
		}
		public static void DrawCross(Graphics g, Rectangle bounds)
		{
			using (Pen pen = new Pen(ThemeManager.currentTheme.Text, 1.6f))
			{
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				// The insets are 3 at the top-left and 4 at the bottom-right because Right and
				// Bottom lie one pixel past the box. In a 14-pixel box both strokes therefore run
				// from offset 3 to offset 10.
				g.DrawLine(pen, bounds.Left + 3, bounds.Top + 3, bounds.Right - 4, bounds.Bottom - 4);
				g.DrawLine(pen, bounds.Right - 4, bounds.Top + 3, bounds.Left + 3, bounds.Bottom - 4);
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;
			}
		}
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if (CloseButtonBounds.Contains(e.Location) && closeHandler != null)
			{
				closeHandler();
			}
		}
		public void SetTitle(string title)
		{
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
			// Moves the origin near the bottom-left corner and turns it a quarter turn
			// anticlockwise. Text drawn at (0,0) then runs upward from 4 pixels above the bottom
			// edge.
			g.TranslateTransform(1f, Height - 4);
			g.RotateTransform(-90f);
			using (SolidBrush textBrush = new SolidBrush(ThemeManager.currentTheme.InactiveCaptionText))
			{
				g.DrawString(Text, Font, textBrush, 0f, 0f);
			}
			g.Restore(state);
		}
		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			// The top 20 pixels count as the button, which covers the cross drawn at y 3 to 17.
			if (e.Y < 20 && collapseHandler != null)
			{
				collapseHandler();
			}
		}
	}
}
