/*
 * Checks the device and network context menus: which items each popup shows or enables for the
 * selection, node state and transport, and which view events their clicks raise and with what
 * arguments. Harness.AnswerDialog is armed before the click that opens a dialog, because that
 * click blocks in the dialog's modal loop until the timer closes it. Device renames reach the host
 * as fixed-length ASCII, and network renames are routed by transport type.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ObcomLib;
using Xunit;

namespace SystemViewLib.Tests
{
	public class MenuTests
	{
		[Fact]
		public void DeviceMenuRenamesAndRaisesItsEvents()
		{
			using (var harness = new Harness())
			{
				cVirtualNet stage = harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "Amp");
				SystemViewBarBase bar = harness.Bar("Amp");
				var raised = new List<string>();
				// Captures the raw bytes handed to the host, so their padding can be checked.
				byte[] newName = null;
				harness.View.RenameDeviceEvent += (netnode, name) => newName = name;
				harness.View.PropertiesViewEvent += (nodes, vnets, selected) => raised.Add("properties " + selected.Single().DeviceName);
				harness.View.StartLoaderEvent += (sender, e) => raised.Add("loader");
				harness.View.WinkEvent += (sender, e) => raised.Add("wink " + e.WinkEventType);
				harness.View.EnableDisableAlarms += (sender, e) => raised.Add("alarms");
				bar.NetNodeModule.NetNode.WorstAlarmState = cAlarmState.State.Alarm;

				// The menu pops up before the dialog is armed; the timer fires only once
				// PerformClick enters the dialog's modal loop.
				ContextMenu menu = harness.RightClick(bar);
				Harness.AnswerDialog("OK", dialog => dialog.Controls.OfType<TextBox>().Single().Text = "Main Amp");
				Harness.Item(menu, "Rename Device").PerformClick();
				foreach (string item in new[] { "Properties", "Load Firmware", "Wink", "Ignore Incidents" })
				{
					// Each item is clicked on a freshly popped menu, because RightClick reruns the
					// popup handler for every click, as a user's right-click would.
					Harness.Item(harness.RightClick(bar), item).PerformClick();
				}

				// "Main Amp" has 8 characters, so four spaces pad it to the 12 bytes the event
				// carries, while the bar shows the unpadded name.
				Assert.Equal(Encoding.ASCII.GetBytes("Main Amp    "), newName);
				Assert.Equal("Main Amp", bar.Text);
				Assert.Equal(new[] { "properties Main Amp", "loader", "wink SelectedOnly", "alarms" }, raised);
			}
		}

		[Fact]
		public void PropertiesListTheSelectionUpToTheFirstOfflineNode()
		{
			using (var harness = new Harness())
			{
				harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "A", "B", "C");
				harness.Bar("B").NetNodeModule.NetNode.OfflineDevice = true;
				List<cNetNode> selectedNodes = null;
				harness.View.PropertiesViewEvent += (nodes, vnets, selected) => selectedNodes = selected;
				harness.Click(harness.Bar("A"));
				harness.Click(harness.Bar("B"), keys: "ctrl");
				harness.Click(harness.Bar("C"), keys: "ctrl");
				Harness.Item(harness.RightClick(harness.Bar("C")), "Properties").PerformClick();

				// With A, B and C selected and B offline, only A is listed: the list stops at the
				// first offline node, so C is left out although it is online.
				Assert.Equal(new[] { "A" }, selectedNodes.Select(node => node.DeviceName));
			}
		}

		[Fact]
		public void DeviceMenuItemsFollowTheSelectionAlarmsAndIgnorePasswords()
		{
			using (var harness = new Harness())
			{
				harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "Amp", "Dsp");
				SystemViewBarBase amp = harness.Bar("Amp");
				amp.NetNodeModule.NetNode.AlarmsLevelDisable = true;
				Menu menu = harness.RightClick(amp);
				// A single device with incidents ignored offers Enable All Incidents and no group
				// items.
				Assert.Equal(new[] { "Load Firmware", "Rename Device", "Properties", "Enable All Incidents", "Launch Panels", "Wink" }, Harness.Visible(menu));

				harness.View.IgnorePasswords = true;
				harness.Click(harness.Bar("Dsp"), keys: "ctrl");
				menu = harness.RightClick(harness.Bar("Dsp"));
				// With passwords ignored and two devices selected, the rename and firmware items
				// are gone, and group creation and Apply Handle Name(s) appear.
				Assert.Equal(new[] { "Properties", "Launch Panels", "Wink", "Create New Device Group", "Apply Handle Name(s)" }, Harness.Visible(menu));
			}
		}

		[Fact]
		public void RenameCutsLongNamesAndHandleNamesUseEachDevicesAddress()
		{
			using (var harness = new Harness())
			{
				cVirtualNet stage = harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "Amp", "Dsp");
				var names = new Dictionary<string, string>();
				harness.View.RenameDeviceEvent += (netnode, name) => names[netnode.DeviceName] = Encoding.ASCII.GetString(name);
				Harness.AnswerDialog("OK", dialog => dialog.Controls.OfType<TextBox>().Single().Text = "A Very Long Amp Name");
				Harness.Item(harness.RightClick(harness.Bar("Amp")), "Rename Device").PerformClick();
				// "A Very Long Amp Name" is cut to its first 12 bytes, "A Very Long ", and the
				// event arrives while the node is still named "Amp".
				Assert.Equal("A Very Long ", names["Amp"]);

				harness.View.IgnorePasswords = true;
				cNetNode[] nodes = stage.AssignedNetwork.NetNodes.ToArray();
				nodes[0].DeviceHandle = 0x0003001A;
				nodes[1].DeviceHandle = 0x0003002B;
				// The assertions expect both nodes to be renamed, so the selection holds Amp as
				// well as the ctrl-clicked Dsp.
				harness.Click(harness.Bar(nodes[1]), keys: "ctrl");
				Harness.Item(harness.RightClick(harness.Bar(nodes[1])), "Apply Handle Name(s)").PerformClick();
				// Each name is H followed by its handle's low four hex digits: 0x0003001A gives
				// H001A and 0x0003002B gives H002B.
				Assert.Equal(new[] { "H001A", "H002B" }, nodes.Select(node => node.DeviceName));
				// The key shows that the node had kept the full dialog text rather than the
				// 12-byte cut; this name may arrive NUL-padded, hence the trim.
				Assert.Equal("H001A", names["A Very Long Amp Name"].TrimEnd('\0'));
			}
		}

		[Fact]
		public void NetworkMenuRenamesLocatesGoesOnlineShowsPropertiesAndDeletes()
		{
			using (var harness = new Harness())
			{
				cVirtualNet stage = harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "Amp", "Dsp");
				cVirtualNet ipDevices = harness.AddNetwork("IP", NetworkTransportTypes.IpDevice, "Processor");
				NetworkBar stageBar = harness.View.FindNetworkBar(stage);
				var raised = new List<string>();
				harness.View.RenameNetworkEvent += (port, name) => raised.Add("rename " + port + " " + name);
				harness.View.RoutingWinkEvent += (sender, e) => raised.Add("wink " + e.DeviceHandle);
				harness.View.GoOnlineOfflinetoNetworkEvent += (sender, vnet) => raised.Add("online " + vnet.Networkname);
				harness.View.NetworkPropertiesEvent += (sender, vnet) => raised.Add("properties " + vnet.Networkname);
				harness.View.DeleteNetworkEvent += (sender, vnet) => raised.Add("delete " + vnet.Networkname);

				Harness.AnswerDialog("OK", dialog => dialog.Controls.OfType<TextBox>().Single().Text = "Main");
				// The port given is "Stage", because AddNetwork uses the network name as its port.
				Harness.Item(harness.RightClick(stageBar), "Rename Network").PerformClick();
				foreach (string item in new[] { "Locate Devices", "Go Online/Offline", "Network Properties" })
				{
					Harness.Item(harness.RightClick(stageBar), item).PerformClick();
				}
				// Rename Network on an IP device network opens no dialog and raises the properties
				// event instead, which is the "properties IP" entry.
				Harness.Item(harness.RightClick(harness.View.FindNetworkBar(ipDevices)), "Rename Network").PerformClick();
				// Armed for the confirmation dialog that the following Delete Network opens.
				Harness.AnswerDialog("OK");
				Harness.Item(harness.RightClick(stageBar), "Delete Network").PerformClick();

				// Locate Devices winks from the highest handle down, so the handles are sorted in
				// descending order to match.
				uint[] handles = stage.AssignedNetwork.NetNodes.Select(node => node.DeviceHandle).OrderByDescending(handle => handle).ToArray();
				Assert.Equal(new[] { "rename Stage Main", "wink " + handles[0], "wink " + handles[1], "online Main", "properties Main", "properties IP", "delete Main" }, raised);
				Assert.Equal("Main", stageBar.NetworkName);
				Assert.Null(harness.View.FindNetworkBar(stage));
				Assert.DoesNotContain(stage.AssignedNetwork.NetNodes[0], harness.View.NetNodes);
				// Only the IP network's Processor node stays in the view.
				Assert.True(harness.View.NetNodes.Count == 1 && stageBar.IsDisposed);
			}
		}

		[Fact]
		public void HoldingTheLeftButtonOnANetworkBarOpensItsMenuAndAClickDoesNot()
		{
			using (var harness = new Harness())
			{
				NetworkBar bar = harness.View.FindNetworkBar(harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "Amp"));
				var popups = new List<Control>();
				// Each popup records its source control and schedules an xdotool Escape 50 ms
				// later to close the menu, so the test can go on.
				bar.ContextMenu.Popup += (sender, e) =>
				{
					popups.Add(bar.ContextMenu.SourceControl);
					var timer = new Timer { Interval = 50 };
					timer.Tick += (o, args) =>
					{
						timer.Dispose();
						System.Diagnostics.Process.Start("xdotool", "key Escape").WaitForExit();
					};
					timer.Start();
				};

				// A full click, with press and release, opens no menu within 1.5 seconds.
				harness.Click(bar);
				Harness.Pump(1500);
				Assert.Empty(popups);
				// Only a press with no release is sent; holding it through the pump opens the menu
				// on this bar.
				Harness.Call(bar, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 40, bar.Height / 2, 0));
				Harness.Pump(1500);
				Assert.Equal(new Control[] { bar }, popups);
			}
		}

		[Fact]
		public void NetworkMenuPopupDisablesRenameOnEthernetAndDeleteOnIpDevices()
		{
			using (var harness = new Harness())
			{
				cVirtualNet ethernet = SystemViewExample.HostForm.Network("Ethernet", NetworkTransportTypes.Ethernet, "eth0");
				harness.View.EthernetNodeVnet = ethernet;
				harness.View.AddEthernetBar();
				cVirtualNet ipDevices = harness.AddNetwork("IP", NetworkTransportTypes.IpDevice);

				Menu menu = harness.RightClick(harness.View.FindNetworkBar(ethernet));
				// Ethernet networks can be deleted but not renamed; IP device networks are the
				// reverse.
				Assert.False(Harness.Item(menu, "Rename Network").Enabled);
				Assert.True(Harness.Item(menu, "Delete Network").Enabled);
				menu = harness.RightClick(harness.View.FindNetworkBar(ipDevices));
				Assert.True(Harness.Item(menu, "Rename Network").Enabled);
				Assert.False(Harness.Item(menu, "Delete Network").Enabled);
			}
		}

		[Fact]
		public void RenameNetworkTellsTheHostByTransportAndSkipsAnUnchangedName()
		{
			using (var harness = new Harness())
			{
				cVirtualNet ethernet = harness.AddNetwork("Bridge", NetworkTransportTypes.Ethernet);
				cVirtualNet stage = harness.AddNetwork("Stage", NetworkTransportTypes.OneWire);
				cVirtualNet ipDevices = harness.AddNetwork("IP", NetworkTransportTypes.IpDevice);
				var raised = new List<string>();
				harness.View.RenameEtherbridgeNetworkEvent += name => raised.Add("bridge " + name);
				harness.View.RenameNetworkEvent += (port, name) => raised.Add("network " + port + " " + name);

				// An Ethernet rename goes to RenameEtherbridgeNetworkEvent, which carries only the
				// new name.
				harness.View.RenameNetwork(ethernet, "Bridge 2");
				// Renaming a network to its current name raises nothing.
				harness.View.RenameNetwork(stage, "Stage");
				harness.View.RenameNetwork(stage, "Stage 2");
				// The IP device rename raises no event but still updates the bar's NetworkName,
				// and a null network raises nothing.
				harness.View.RenameNetwork(ipDevices, "IP 2");
				harness.View.RenameNetwork(null, "None");

				Assert.Equal(new[] { "bridge Bridge 2", "network Stage Stage 2" }, raised);
				Assert.Equal("IP 2", harness.View.FindNetworkBar(ipDevices).NetworkName);
			}
		}
	}
}
