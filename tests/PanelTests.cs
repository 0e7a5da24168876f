/*
 * Checks when the view asks the host to launch device panels, by double-click, by menu for a
 * selection or a network, and all at once, and how an open panel and its bar keep each other in
 * step.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ControlLib;
using ControlPanelLib;
using ObcomLib;
using Xunit;

namespace SystemViewLib.Tests
{
	public class PanelTests
	{
		[Fact]
		public void PanelsLaunchOnceAgainAfterDismissalAndNeverForADisconnectedNode()
		{
			using (var harness = new Harness())
			{
				harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "A", "B", "Off");
				harness.Bar("Off").NetNodeModule.NetNode.Connected = false;
				var launched = new List<string>();
				var progressShown = false;
				harness.View.LaunchPanelEvent += (sender, e) =>
				{
					launched.Add(e.NetNodeModule.NetNode.DeviceName);
					// Records whether a progress panel was on screen during any launch.
					progressShown |= Application.OpenForms.OfType<ProgressPanel>().Any(progress => progress.Visible);
					return true;
				};
				var multiple = new List<string>();
				harness.View.LaunchMultiplePanelsEvent += (sender, e) => multiple.AddRange(e.NetNodeModules.Select(module => module.NetNode.DeviceName));

				harness.DoubleClick(harness.Bar("A"));
				ctlControlPanelBase panel = harness.Bar("A").ControlPanel;
				// A second double-click while the panel is open raises no launch.
				harness.DoubleClick(harness.Bar("A"));
				panel.Close();
				// Closing only dismisses and hides the panel; the next double-click shows it again
				// and counts as a second launch.
				Assert.True(panel.Dismissed && !panel.Visible);
				harness.DoubleClick(harness.Bar("A"));
				// Off is disconnected, so its double-click raises nothing.
				harness.DoubleClick(harness.Bar("Off"));
				Assert.Equal(new[] { "A", "A" }, launched);
				Assert.True(panel.Visible && !panel.Dismissed);

				harness.Click(harness.Bar("A"));
				harness.Click(harness.Bar("B"), keys: "ctrl");
				// Two selected devices go into one LaunchMultiplePanelsEvent rather than one event
				// each.
				Harness.Item(harness.RightClick(harness.Bar("B")), "Launch Panels").PerformClick();
				Assert.Equal(new[] { "A", "B" }, multiple);

				launched.Clear();
				harness.View.LaunchAllPanels2();
				// Launching all raises the single-panel event for every device, Off included, in
				// the order Off, B, A, under a progress panel that is hidden afterwards.
				Assert.Equal(new[] { "Off", "B", "A" }, launched);
				Assert.True(progressShown);
				Assert.DoesNotContain(Application.OpenForms.OfType<ProgressPanel>(), progress => progress.Visible);
			}
		}

		[Fact]
		public void NetworkMenuLaunchesThePanelsOfThatNetworksDevicesOnly()
		{
			using (var harness = new Harness())
			{
				cVirtualNet stage = harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "A", "B");
				harness.AddNetwork("Bridge", NetworkTransportTypes.Ethernet, "C");
				var launched = new List<string>();
				harness.View.LaunchMultiplePanelsEvent += (sender, e) => launched.AddRange(e.NetNodeModules.Select(module => module.NetNode.DeviceName));

				harness.Click(harness.Bar("C"));
				// C on another network is selected, yet the Stage menu launches only A and B;
				// their order is not checked.
				Harness.Item(harness.RightClick(harness.View.FindNetworkBar(stage)), "Launch Panels").PerformClick();

				Assert.Equal(new[] { "A", "B" }, launched.OrderBy(name => name));
			}
		}

		[Fact]
		public void BarsFollowTheirPanels()
		{
			using (var harness = new Harness(online: true))
			{
				harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "A", "B");
				SystemViewBarBase bar = harness.Bar("A");
				cNetNode netNode = bar.NetNodeModule.NetNode;
				harness.DoubleClick(bar);
				ctlControlPanelBase panel = bar.ControlPanel;

				// Edits made on the panel write through to the node and to the bar text.
				panel.DeviceName = "Renamed";
				panel.AlarmsDisabled = true;
				Assert.Equal("Renamed", netNode.DeviceName);
				Assert.True(netNode.AlarmsLevelDisable);
				Assert.Equal("Renamed (incidents ignored)", bar.Text);
				Assert.Same(netNode, harness.View.GetNetNode(panel));

				harness.View.SetActiveBar(netNode);
				// SetActiveBar paints A's top edge orange and leaves B's unmarked.
				Assert.Equal(Color.Orange.ToArgb(), Harness.PixelAt(bar, new Point(bar.Width / 2, 0)).ToArgb());
				Assert.NotEqual(Color.Orange.ToArgb(), Harness.PixelAt(harness.Bar("B"), new Point(bar.Width / 2, 0)).ToArgb());

				harness.Click(harness.Bar("B"));
				// The selection moves back from B to the bar of the panel's node.
				harness.View.SetSelectedBarForControlPanel(panel);
				Assert.Same(bar, harness.View.GetSelectedBar());
				Assert.False(harness.Bar("B").BarFocused);

				// Removing the panel clears the node's launched state and the bar's panel, and
				// disposes the panel.
				harness.View.RemovePanel(panel, true, true);
				Assert.False(netNode.IsPanelLaunched(null));
				Assert.Null(bar.ControlPanel);
				Assert.True(panel.IsDisposed);
			}
		}
	}
}
