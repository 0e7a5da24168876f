/*
 * A bar that owns a list of child bars and draws a +/- glyph near its left edge. A left click
 * inside the glyph flips BarExpanded, whose setter shows or hides each non-null child, repaints,
 * and then calls the delegate given at construction so the owner can lay the bars out again. Its
 * text starts to the right of the glyph.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObcomLib;

namespace SystemViewLib
{
	/// <summary>
	/// A bar with child bars, expanded or collapsed by clicking the +/- glyph it draws.
	/// </summary>
	public abstract class SystemViewBarContainer : SystemViewBarBase
	{
		private const int GlyphSize = 9;

		private readonly ExpandContractDelegate _expandContract;

		private bool _barExpanded = true;

		protected SystemViewBarContainer(ExpandContractDelegate expandContract, NetNodeModule netNodeModule)
			: base(netNodeModule)
		{
			_expandContract = expandContract;
			ChildBars = new List<SystemViewBarBase>();
			BackColor = Color.FromArgb(38, 74, 110);
		}

		public delegate void ExpandContractDelegate(object sender, EventArgs e);

		/// <summary>
		/// Shows or hides the child bars, then calls the delegate given to the constructor.
		/// </summary>
		public bool BarExpanded
		{
			get
			{
				return _barExpanded;
			}

			set
			{
				_barExpanded = value;
				// Children change visibility before the delegate runs, so a layout done by the
				// delegate already sees the new state.
				OnBarExpandedChanged();
				Invalidate();
				if (_expandContract != null)
				{
					_expandContract(this, EventArgs.Empty);
				}
			}
		}

		public List<SystemViewBarBase> ChildBars { get; private set; }

		protected override int TextLeft
		{
			get
			{
				// The glyph's right edge is 4 + 9 = 13, so the text starts at x 17.
				return GlyphBounds.Right + 4;
			}
		}

		private Rectangle GlyphBounds
		{
			get
			{
				// The 9 px glyph sits 4 px in and is centred vertically: at the 20 px bar height
				// its top is (20 - 9) / 2 = 5.
				return new Rectangle(4, (Height - GlyphSize) / 2, GlyphSize, GlyphSize);
			}
		}

		protected virtual void OnBarExpandedChanged()
		{
			foreach (SystemViewBarBase bar in ChildBars.Where(bar => bar != null))
			{
				bar.Visible = BarExpanded;
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && GlyphBounds.Contains(e.Location))
			{
				BarExpanded = !BarExpanded;
			}
			base.OnMouseClick(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle glyph = GlyphBounds;
			int middleX = glyph.Left + (glyph.Width / 2);
			int middleY = glyph.Top + (glyph.Height / 2);
			using (var pen = new Pen(ForeColor))
			{
				e.Graphics.DrawRectangle(pen, glyph);
				e.Graphics.DrawLine(pen, glyph.Left + 2, middleY, glyph.Right - 2, middleY);
				// The horizontal stroke alone is a minus for an expanded bar; adding the vertical
				// stroke when collapsed makes a plus.
				if (!BarExpanded)
				{
					e.Graphics.DrawLine(pen, middleX, glyph.Top + 2, middleX, glyph.Bottom - 2);
				}
			}
		}
	}
}
