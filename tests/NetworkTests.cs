/*
 * Covers the offline network's bar, whose device bars come and go with their panels, and the drawn
 * status of an Ethernet network bar, checked by reading pixels.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ControlPanelLib;
using ObcomLib;
using SystemViewExample;
using Xunit;

namespace SystemViewLib.Tests
{
	public class NetworkTests
	{
		[Fact]
		public void OfflineBarsComeAndGoWithTheirPanelsAndTheirNetwork()
		{
			using (var harness = new Harness())
			{
				cVirtualNet offline = HostForm.Network("Offline", NetworkTransportTypes.OneWire, "offline");
				offline.OfflineNetwork = true;
				harness.View.AddNetwork(offline);
				var netNode = new cNetNode { DeviceName = "Spare", DeviceHandle = 0x00040001, OfflineDevice = true };
				// AddOfflineBars gives the hand-built offline node a bar under the offline
				// network.
				harness.View.AddOfflineBars(new NetNodeModule(netNode));
				Harness.Sorted();

				SystemViewBarBase bar = harness.Bar(netNode);
				Assert.Same(harness.View.FindNetworkBar(offline), harness.View.OfflineNetwork);
				Assert.Equal(new[] { bar }, harness.View.OfflineNetwork.ChildBars);
				harness.Click(bar);
				Harness.Item(harness.RightClick(bar), "Launch Panels").PerformClick();
				// Closing the panel removes the offline bar, so Bar finds nothing and the network
				// has no children.
				bar.ControlPanel.Close();
				Assert.Null(harness.Bar(netNode));
				Assert.Empty(harness.View.OfflineNetwork.ChildBars);

				harness.View.AddOfflineBars(new NetNodeModule(netNode));
				// Removing the offline network drops its bar and every node, including the offline
				// bar just added again.
				harness.View.RemoveOfflinenetwork();
				Assert.Null(harness.View.OfflineNetwork);
				Assert.Null(harness.View.FindNetworkBar(offline));
				Assert.Empty(harness.View.NetNodes);
			}
		}

		[Fact]
		public void NetworkBarsDrawTheirStatus()
		{
			using (var harness = new Harness())
			{
				cVirtualNet ethernet = HostForm.Network("Bridge", NetworkTransportTypes.Ethernet, "eth0");
				harness.View.EthernetNodeVnet = ethernet;
				harness.View.AddEthernetBar();
				var raised = new List<cVirtualNet>();
				harness.View.GoOnlineOfflinetoNetworkEvent += (sender, vnet) => raised.Add(vnet);
				NetworkBar bar = harness.View.FindNetworkBar(ethernet);
				// The status mark is sampled 10 px from the right edge and the warning spot 65 px
				// from it, both at mid-height.
				var mark = new Point(bar.Width - 10, bar.Height / 2);
				var warning = new Point(bar.Width - 65, bar.Height / 2);

				// The bar reads "Ethernet" although the network was created as Bridge.
				Assert.Equal("Ethernet", bar.NetworkName);
				Assert.Equal(Color.DarkRed.ToArgb(), Harness.PixelAt(bar, mark).ToArgb());
				harness.View.SetNodeConnected(ethernet, true);
				Assert.Equal(Color.ForestGreen.ToArgb(), Harness.PixelAt(bar, mark).ToArgb());
				Assert.NotEqual(Color.Gold.ToArgb(), Harness.PixelAt(bar, warning).ToArgb());
				// Either the invalid-address flag or the duplicate-IP flag paints the warning spot
				// gold.
				harness.View.DevicesDiscoveredWithInvalidAddress = true;
				Assert.Equal(Color.Gold.ToArgb(), Harness.PixelAt(bar, warning).ToArgb());
				harness.View.DevicesDiscoveredWithInvalidAddress = false;
				harness.View.DevicesDiscoveredSameIPAddress = true;
				Assert.Equal(Color.Gold.ToArgb(), Harness.PixelAt(bar, warning).ToArgb());

				// Clicking at the status mark asks to take that network online or offline.
				harness.Click(bar, x: mark.X);
				Assert.Equal(new[] { ethernet }, raised);
			}
		}
	}
}
