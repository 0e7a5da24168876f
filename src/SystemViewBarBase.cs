using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using ControlPanelLib;
using ObcomLib;
using StackLib;

namespace SystemViewLib
{
	/// <summary>
	/// A bar of the system view: a strip of fixed height that paints its text and its focused and
	/// active state. A bar learns its node's state through messages the host routes: it asks
	/// under its own handle, BarHandle, and takes the replies sent to that handle.
	/// </summary>
	public abstract class SystemViewBarBase : UserControl
	{
		public const int BarHeight = 20;

		private static readonly Color FocusedColour = Color.FromArgb(51, 153, 255);

		private bool _barActive;

		private bool _barFocused;

		protected SystemViewBarBase(NetNodeModule netNodeModule)
		{
			NetNodeModule = netNodeModule ?? new NetNodeModule(null);
			Height = BarHeight;
			DoubleBuffered = true;
			BackColor = Color.FromArgb(96, 96, 96);
			ForeColor = Color.White;
		}

		#region Nested types

		public enum MouseEventType
		{
			Click,

			MouseDown
		}

		public class BarFocusedEventArgs : EventArgs
		{
			public BarFocusedEventArgs(MouseEventArgs mouseEventArgs, MouseEventType mouseEventType)
			{
				MouseEventArgs = mouseEventArgs;
				MouseEventType = mouseEventType;
			}

			public MouseEventArgs MouseEventArgs { get; private set; }

			public MouseEventType MouseEventType { get; private set; }
		}

		#endregion

		#region Events

		public event EventHandler AddDraggedBarToSelectionEvent;

		public event EventHandler<BarFocusedEventArgs> BarFocusedEvent;

		public event EventHandler<ContextMenuEventArgs> ContextMenuEvent;

		public event RouteMessageEventHandler RouteMessageEvent;

		#endregion

		#region Properties

		public bool BarActive
		{
			set
			{
				_barActive = value;
				Invalidate();
			}
		}

		public bool BarFocused
		{
			get
			{
				return _barFocused;
			}

			set
			{
				_barFocused = value;
				Invalidate();
			}
		}

		public uint BarHandle { get; set; }

		public ctlControlPanelBase ControlPanel
		{
			get
			{
				cNetNode netNode = NetNodeModule.NetNode;
				return netNode == null ? null : netNode.NetNodeViewStrat.GetPanel(NetNodeModule) as ctlControlPanelBase;
			}
		}

		public NetNodeModule NetNodeModule { get; private set; }

		/// <summary>
		/// Drawn at the right end of the bar.
		/// </summary>
		protected virtual string RightText
		{
			get
			{
				return null;
			}
		}

		protected virtual Color TextColour
		{
			get
			{
				return ForeColor;
			}
		}

		protected virtual int TextLeft
		{
			get
			{
				return 4;
			}
		}

		#endregion

		#region Messages

		/// <summary>
		/// Asks the node, through RouteMessageEvent, for its state for this bar: the data holds the
		/// module index for a module's bar.
		/// </summary>
		public void CreateAssignments()
		{
			cNetNode netNode = NetNodeModule.NetNode;
			if (netNode == null || RouteMessageEvent == null)
			{
				return;
			}

			var msg = new sMsg
			{
				Source = BarHandle,
				Destination = netNode.DeviceHandle,
				Data = NetNodeModule.ModuleIndex.HasValue ? new[] { (byte)NetNodeModule.ModuleIndex.Value } : new byte[0]
			};
			RouteMessageEvent(this, new RouteMessageEventArgs(msg));
		}

		/// <summary>
		/// Takes a message sent to this bar's handle and returns true; returns false for any other.
		/// </summary>
		public bool UseMsg(sMsg msg)
		{
			if (msg.Destination != BarHandle)
			{
				return false;
			}

			OnMsg(msg);
			Invalidate();
			return true;
		}

		/// <summary>
		/// What a bar learns from a message sent to it; a bar without a node learns nothing.
		/// </summary>
		protected virtual void OnMsg(sMsg msg)
		{
		}

		#endregion

		#region Mouse and painting

		protected void RaiseAddDraggedBarToSelection()
		{
			if (AddDraggedBarToSelectionEvent != null)
			{
				AddDraggedBarToSelectionEvent(this, EventArgs.Empty);
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			RaiseBarFocused(e, MouseEventType.Click);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			RaiseBarFocused(e, MouseEventType.MouseDown);
			if (e.Button == MouseButtons.Right && ContextMenuEvent != null)
			{
				ContextMenuEvent(this, new ContextMenuEventArgs(this));
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			using (var brush = new SolidBrush(BarFocused ? FocusedColour : BackColor))
			{
				g.FillRectangle(brush, ClientRectangle);
			}
			if (_barActive)
			{
				using (var pen = new Pen(Color.Orange, 2f) { Alignment = PenAlignment.Inset })
				{
					g.DrawRectangle(pen, new Rectangle(0, 0, Width - 1, Height - 1));
				}
			}

			var textBounds = new Rectangle(TextLeft, 0, Math.Max(0, Width - TextLeft - 4), Height);
			TextRenderer.DrawText(g, Text, Font, textBounds, TextColour, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			if (!string.IsNullOrEmpty(RightText))
			{
				TextRenderer.DrawText(g, RightText, Font, textBounds, TextColour, TextFormatFlags.VerticalCenter | TextFormatFlags.Right);
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		private void RaiseBarFocused(MouseEventArgs e, MouseEventType mouseEventType)
		{
			if ((e.Button == MouseButtons.Left || e.Button == MouseButtons.Right) && BarFocusedEvent != null)
			{
				BarFocusedEvent(this, new BarFocusedEventArgs(e, mouseEventType));
			}
		}

		#endregion
	}
}
