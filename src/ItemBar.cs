using System;
using System.Drawing;
using System.Windows.Forms;
using ObcomLib;

namespace SystemViewLib
{
	/// <summary>
	/// A child bar of a container. It fills its parent's width less its indent, and a left drag
	/// on it drags the bar itself (DragDropEffects.Link).
	/// </summary>
	public abstract class ItemBar : SystemViewBarBase
	{
		private Rectangle _dragBox = Rectangle.Empty;

		private Control _parent;

		protected ItemBar(NetNodeModule netNodeModule)
			: base(netNodeModule)
		{
		}

		/// <summary>
		/// A disconnected node's bar is drawn greyed.
		/// </summary>
		protected override Color TextColour
		{
			get
			{
				cNetNode netNode = NetNodeModule.NetNode;
				return netNode != null && !netNode.Connected ? Color.Silver : ForeColor;
			}
		}

		/// <summary>
		/// The node's name, the module's name for a module, and a mark while its incidents are
		/// ignored.
		/// </summary>
		protected string NodeText()
		{
			cNetNode netNode = NetNodeModule.NetNode;
			uint? moduleIndex = NetNodeModule.ModuleIndex;
			string text = moduleIndex.HasValue
				? string.Format("{0}: {1}", netNode.DeviceName, netNode.GetModuleName(moduleIndex.Value))
				: netNode.DeviceName;

			return netNode.AlarmsLevelDisable ? text + Strings.IncidentsIgnoredMark : text;
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
			FitWidth();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			_dragBox = e.Button == MouseButtons.Left
				? new Rectangle(new Point(e.X - (SystemInformation.DragSize.Width / 2), e.Y - (SystemInformation.DragSize.Height / 2)), SystemInformation.DragSize)
				: Rectangle.Empty;
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if ((e.Button & MouseButtons.Left) == MouseButtons.Left && _dragBox != Rectangle.Empty && !_dragBox.Contains(e.Location))
			{
				_dragBox = Rectangle.Empty;
				RaiseAddDraggedBarToSelection();
				DoDragDrop(this, DragDropEffects.Link);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			_dragBox = Rectangle.Empty;
			base.OnMouseUp(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			cNetNode netNode = NetNodeModule.NetNode;
			if (netNode != null && netNode.IsPanelLaunched(NetNodeModule.ModuleIndex))
			{
				// An open panel is marked by a bar at the left edge.
				e.Graphics.FillRectangle(Brushes.LightGreen, 0, 2, 3, Height - 4);
			}
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			if (_parent != null)
			{
				_parent.Resize -= Parent_Resize;
			}
			_parent = Parent;
			if (_parent != null)
			{
				_parent.Resize += Parent_Resize;
				FitWidth();
			}
		}

		private void FitWidth()
		{
			if (Parent != null)
			{
				Width = Math.Max(0, Parent.ClientSize.Width - Left - SystemView.BarMargin);
			}
		}

		private void Parent_Resize(object sender, EventArgs e)
		{
			FitWidth();
		}
	}
}
