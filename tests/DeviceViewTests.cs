/*
 * Tests how the system view lays out network bars and device bars through a Harness. The first
 * test builds an Ethernet and a OneWire network and checks order, positions, the duplicate-handle
 * trace, the device count and where the groups bar sits; it then collapses and expands the
 * Ethernet bar and disposes the view. The second shows a network's devices, picks Sort then Device
 * Type from the right-click menu, and checks the new order, the reported sort type and which menu
 * item is checked.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ObcomLib;
using Xunit;

namespace SystemViewLib.Tests
{
	public class DeviceViewTests
	{
		[Fact]
		public void NetworksShowTheirDevicesInSortOrderAndCollapse()
		{
			using (var harness = new Harness())
			{
				var counts = new List<int>();
				harness.View.SetDeviceCountEvent += (sender, e) => counts.Add(e.Count);
				// Captures trace output, so the duplicate-handle message can be asserted.
				var traced = new StringListener();
				Trace.Listeners.Add(traced);

				cVirtualNet ethernet = ObcomNetwork("Ethernet", NetworkTransportTypes.Ethernet);
				Harness.Node(ethernet, "Beta", 2);
				Harness.Node(ethernet, "Alpha", 1);
				// Repeat has the same third argument as Alpha and, as the asserts show, gets no
				// bar; No Properties gets none either, as its GotDeviceProperties is false.
				Harness.Node(ethernet, "Repeat", 1);
				Harness.Node(ethernet, "No Properties", 3).GotDeviceProperties = false;
				harness.View.EthernetNodeVnet = ethernet;
				harness.View.AddEthernetBar();
				harness.View.AddBars(ethernet);
				cVirtualNet stage = harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "Gamma");
				Harness.Sorted();
				Trace.Listeners.Remove(traced);

				NetworkBar ethernetBar = harness.View.FindNetworkBar(ethernet);
				NetworkBar stageBar = harness.View.FindNetworkBar(stage);
				Assert.Equal(new[] { "Beta", "Alpha" }, ethernetBar.ChildBars.Select(bar => bar.Text));
				Assert.Contains("Duplicate device handle", traced.Text);
				Assert.True(ethernetBar.Top < ethernetBar.ChildBars[0].Top && ethernetBar.ChildBars[0].Top < ethernetBar.ChildBars[1].Top);
				Assert.True(ethernetBar.ChildBars[1].Top < stageBar.Top && stageBar.Top < stageBar.ChildBars[0].Top);
				// The last count is three: two devices on Ethernet and Gamma on Stage.
				Assert.Equal(3, counts.Last());
				// The groups bar starts one margin below the last child's bottom pixel row, which
				// is Bottom - 1.
				Assert.Equal(stageBar.ChildBars[0].Bottom - 1 + SystemView.BarMargin, SystemView.GroupsBar.Top);

				// x 8 falls inside the glyph, which spans x 4 to 12, so the click toggles
				// expansion.
				harness.Click(ethernetBar, x: 8);
				Harness.Sorted();
				Assert.False(ethernetBar.ChildBars[0].Visible);
				// With its children hidden, the next network bar follows the collapsed bar
				// directly.
				Assert.Equal(ethernetBar.Bottom - 1 + SystemView.BarMargin, stageBar.Top);

				harness.Click(ethernetBar, x: 8);
				Harness.Sorted();
				Assert.True(ethernetBar.ChildBars[0].Visible);
				Assert.True(ethernetBar.ChildBars[1].Bottom < stageBar.Top);

				harness.View.Dispose();
				// Disposing the view also disposes the child bars it holds.
				Assert.True(harness.View.IsDisposed && ethernetBar.ChildBars[0].IsDisposed);
			}
		}

		[Fact]
		public void DevicesSortByNameOrTypeFromTheNetworkMenu()
		{
			using (var harness = new Harness())
			{
				var sortTypes = new List<PodConst.TreeSortTypes>();
				harness.View.ChangeDevicesViewSortTypeEvent += sortType => sortTypes.Add(sortType);
				cVirtualNet stage = ObcomNetwork("Stage", NetworkTransportTypes.OneWire);
				Harness.Node(stage, "Bravo", 1, 1);
				Harness.Node(stage, "Alpha", 2, 2);
				Harness.Node(stage, "Charlie", 3, 1);
				NetworkBar bar = harness.Show(stage);
				Assert.Equal(new[] { "Charlie", "Bravo", "Alpha" }, bar.ChildBars.Select(child => child.Text));

				// The bar is clicked first, so it is focused before its context menu is opened.
				harness.Click(bar);
				Harness.Item(Harness.Item(harness.RightClick(bar), "Sort"), "Device Type").PerformClick();
				Harness.Sorted();

				Assert.Equal(new[] { "Alpha", "Charlie", "Bravo" }, bar.ChildBars.Select(child => child.Text));
				Assert.True(bar.ChildBars[0].Top < bar.ChildBars[1].Top && bar.ChildBars[1].Top < bar.ChildBars[2].Top);
				// Choosing Device Type reports FimwareModel once through
				// ChangeDevicesViewSortTypeEvent.
				Assert.Equal(PodConst.TreeSortTypes.FimwareModel, sortTypes.Single());
				// The menu is opened again, so its check marks reflect the new sort.
				System.Windows.Forms.Menu sort = Harness.Item(harness.RightClick(bar), "Sort");
				Assert.False(Harness.Item(sort, "Device Name").Checked);
				Assert.True(Harness.Item(sort, "Device Type").Checked);
			}
		}

		private static cVirtualNet ObcomNetwork(string name, NetworkTransportTypes transportType)
		{
			return SystemViewExample.HostForm.Network(name, transportType, name);
		}

		/// <summary>
		/// Gathers all traced text into one string for the Contains assert.
		/// </summary>
		private sealed class StringListener : TraceListener
		{
			public string Text = string.Empty;

			public override void Write(string message)
			{
				Text += message;
			}

			public override void WriteLine(string message)
			{
				Text += message + "\n";
			}
		}
	}
}
