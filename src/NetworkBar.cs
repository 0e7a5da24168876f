/*
 * Draws a network's header bar above its child bars: a green online or red offline mark at the
 * right end, whose left click raises OnlineOfflineEvent, and a gold square with warning text to
 * its left when address problems were reported. The setters of Connected and the two discovery
 * flags store the value and invalidate, so the next paint shows it. ContainsHandle and
 * ContainsNetNode search ChildBars, letting a caller find a node already shown or a second node
 * with a handle already in use.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObcomLib;

namespace SystemViewLib
{
	/// <summary>
	/// A network's bar, over the bars of its devices or modules. It draws the network's
	/// online/offline mark, which raises OnlineOfflineEvent when clicked, and a warning when
	/// devices were found with invalid or shared IP addresses.
	/// </summary>
	public class NetworkBar : SystemViewBarContainer
	{
		private const int MarkWidth = 50;

		private bool _connected;

		private bool _devicesDiscoveredSameIpAddress;

		private bool _devicesDiscoveredWithInvalidAddress;

		/// <summary>
		/// Null is passed as the module, so the base gives this bar a NetNodeModule without a node.
		/// </summary>
		public NetworkBar(ExpandContractDelegate expandContract, string name, cVirtualNet vnet)
			: base(expandContract, null)
		{
			NetworkName = name;
			VirtualNetwork = vnet;
		}

		public event EventHandler OnlineOfflineEvent;

		public bool Connected
		{
			set
			{
				_connected = value;
				Invalidate();
			}
		}

		public bool DevicesDiscoveredSameIpAddress
		{
			set
			{
				_devicesDiscoveredSameIpAddress = value;
				Invalidate();
			}
		}

		public bool DevicesDiscoveredWithInvalidAddress
		{
			set
			{
				_devicesDiscoveredWithInvalidAddress = value;
				Invalidate();
			}
		}

		public string NetworkName
		{
			get
			{
				return Text;
			}

			set
			{
				Text = value;
			}
		}

		public UnsupportedDevicesBar UnsupportedDevicesBar { get; set; }

		public cVirtualNet VirtualNetwork { get; set; }

		private Rectangle MarkBounds
		{
			get
			{
				// The mark keeps 4 px from the right edge and 3 px above and below; on a 300 px
				// wide, 20 px high bar it starts at x 246 and is 14 px high from y 3.
				return new Rectangle(Width - MarkWidth - 4, 3, MarkWidth, Height - 6);
			}
		}

		/// <summary>
		/// True when a child bar shows another node with the same device handle.
		/// </summary>
		public bool ContainsHandle(cNetNode netNode)
		{
			// Null entries and the node itself are skipped, so a node never matches its own
			// handle.
			return ChildBars.Any(bar => bar != null && bar.NetNodeModule.NetNode != null
				&& bar.NetNodeModule.NetNode != netNode && bar.NetNodeModule.NetNode.DeviceHandle == netNode.DeviceHandle);
		}

		public bool ContainsNetNode(cNetNode netNode)
		{
			return ChildBars.Any(bar => bar != null && bar.NetNodeModule.NetNode == netNode);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			// Only a left click inside the mark raises the event; the base still runs, so the
			// glyph toggle and focus handling happen for any click.
			if (e.Button == MouseButtons.Left && MarkBounds.Contains(e.Location) && OnlineOfflineEvent != null)
			{
				OnlineOfflineEvent(this, EventArgs.Empty);
			}
			base.OnMouseClick(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			Rectangle mark = MarkBounds;
			g.FillRectangle(_connected ? Brushes.ForestGreen : Brushes.DarkRed, mark);
			TextRenderer.DrawText(g, _connected ? Strings.NetworkOnline : Strings.NetworkOffline, Font, mark, Color.White,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

			// Only the set warnings are joined; with neither set the string is empty and nothing
			// further is drawn.
			string warning = string.Join(", ", new[]
			{
				_devicesDiscoveredWithInvalidAddress ? Strings.NetworkInvalidAddresses : null,
				_devicesDiscoveredSameIpAddress ? Strings.NetworkSameIpAddresses : null
			}.Where(text => text != null));
			if (warning.Length > 0)
			{
				// A square as tall as the mark sits 4 px to its left, and the warning text is
				// right-aligned in the space left of that square.
				var warningMark = new Rectangle(mark.Left - mark.Height - 4, mark.Top, mark.Height, mark.Height);
				g.FillRectangle(Brushes.Gold, warningMark);
				TextRenderer.DrawText(g, warning, Font, new Rectangle(0, 0, warningMark.Left - 4, Height), Color.Gold,
					TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
			}
		}
	}
}
