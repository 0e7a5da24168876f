/*
 * Runs a sample host for a SystemView. Main reads two flags, builds the form, fills it with sample
 * networks and starts the message loop. The HostForm constructor attaches every SystemView handler
 * before AddSampleSystem adds any bar. Most handlers only print the event name and its arguments
 * to the console. OnCreateGroup, OnLaunchPanel and OnUpdateGroupPanel create or reuse groups and
 * panels. OnRouteMessage answers from _routedModules, which AddSampleSystem fills, and
 * _nextBarHandle is a counter that each handle request advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ControlPanelLib;
using Grouping;
using ObcomLib;
using StackLib;
using SystemViewLib;

namespace SystemViewExample
{
	public static class Program
	{
		/// <summary>
		/// Shows a sample system. --modules starts in module view, --online sets Online.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			// This runs before any form is created, because visual styles apply only to controls
			// made after the call.
			Application.EnableVisualStyles();
			// Contains is LINQ over the argument array, so flags match exactly and
			// case-sensitively, may come in any order, and unknown arguments are ignored.
			var host = new HostForm(args.Contains("--modules"), args.Contains("--online"));
			// The sample is added only after the constructor has attached every handler.
			host.AddSampleSystem();
			Application.Run(host);
		}
	}

	/// <summary>
	/// The host's part: a form filled by one SystemView, and the handlers of its events. It also
	/// stands in for the devices: each bar's request is answered at once with whether the
	/// module's outputs are routed.
	/// </summary>
	public class HostForm : Form
	{
		/// <summary>
		/// Modules that OnRouteMessage reports as routed: NGIN Rack's modules 0 and 2, added in
		/// AddSampleSystem.
		/// </summary>
		private readonly HashSet<NetNodeModule> _routedModules = new HashSet<NetNodeModule>();

		/// <summary>
		/// Each handle request gets the current value and then advances it, so the first bar gets
		/// 0x8000 and the second 0x8001.
		/// </summary>
		private uint _nextBarHandle = 0x8000;

		public HostForm(bool modules, bool online)
		{
			Text = "SystemView example";
			ClientSize = new System.Drawing.Size(360, 600);
			// This is set on the type, not on an instance, and it is set before the SystemView is
			// built.
			cNetNode.DevicesViewType = modules ? DevicesViewType.ModuleView : DevicesViewType.DeviceView;

			SystemView = new SystemView { Dock = DockStyle.Fill, Online = online };
			Controls.Add(SystemView);

			SystemView.CreateGroupEvent += OnCreateGroup;
			SystemView.LaunchPanelEvent += OnLaunchPanel;
			SystemView.UpdateGroupPanelEvent += OnUpdateGroupPanel;
			// The sender is cast to SystemViewBarBase, so this event must be raised by a bar.
			SystemView.GetNextHandle += (sender, e) => ((SystemViewBarBase)sender).BarHandle = _nextBarHandle++;
			SystemView.RouteMessageEvent += OnRouteMessage;
			// These one-line handlers only log. Names joins device names with ", ".
			SystemView.PropertiesViewEvent += (netnodes, vnets, selected) => Print("PropertiesViewEvent", netnodes.Count + " nodes, " + vnets.Count + " networks, selected " + Names(selected));
			SystemView.DeleteNetworkEvent += (sender, vnet) => Print("DeleteNetworkEvent", vnet.Networkname);
			SystemView.GoOnlineOfflinetoNetworkEvent += (sender, vnet) => Print("GoOnlineOfflinetoNetworkEvent", vnet.Networkname);
			SystemView.ChangeGroupEvent += (group, members, add) => Print("ChangeGroupEvent", group.GroupNumber + (add ? " add " : " remove ") + Names(members.Select(module => module.NetNode)));
			SystemView.ChangeDevicesViewSortTypeEvent += sortType => Print("ChangeDevicesViewSortTypeEvent", sortType);
			SystemView.ChangeModulesViewSortTypeEvent += sortType => Print("ChangeModulesViewSortTypeEvent", sortType);
			// The handler always returns true to the SystemView after logging.
			SystemView.DevicesViewTypeChangeEvent += (sender, e) =>
			{
				Print("DevicesViewTypeChangeEvent", e.DevicesViewType);
				return true;
			};
			// It reads the current selection from the view, not from the event arguments.
			SystemView.EnableDisableAlarms += (sender, e) => Print("EnableDisableAlarms", Names(SystemView.SelectedNetNodes));
			SystemView.GroupsBarExpandedContractedEvent += (sender, e) => Print("GroupsBarExpandedContractedEvent", string.Empty);
			SystemView.SetPanelFocusEvent += panel => Print("SetPanelFocusEvent", panel == null ? "no panel" : panel.DeviceName);
			SystemView.LaunchMultiplePanelsEvent += (sender, e) => Print("LaunchMultiplePanelsEvent", Names(e.NetNodeModules.Where(module => module.NetNode != null).Select(module => module.NetNode)));
			SystemView.NetworkPropertiesEvent += (sender, vnet) => Print("NetworkPropertiesEvent", vnet.Networkname);
			// The new name arrives as bytes and is decoded as ASCII. The quotes keep any space
			// padding visible.
			SystemView.RenameDeviceEvent += (netnode, newName) => Print("RenameDeviceEvent", netnode.DeviceName + " -> '" + System.Text.Encoding.ASCII.GetString(newName) + "'");
			SystemView.RenameEtherbridgeNetworkEvent += newName => Print("RenameEtherbridgeNetworkEvent", newName);
			SystemView.RenameGroupEvent += (groupNumber, groupName) => Print("RenameGroupEvent", groupNumber + " " + groupName);
			SystemView.RenameNetworkEvent += (portname, newName) => Print("RenameNetworkEvent", portname + " " + newName);
			// X8 prints the handle as eight hex digits, so 0x00010002 appears as "00010002".
			SystemView.RoutingWinkEvent += (sender, e) => Print("RoutingWinkEvent", e.DeviceHandle.ToString("X8"));
			SystemView.SetDeviceCountEvent += (sender, e) => Print("SetDeviceCountEvent", e.Count);
			SystemView.StartLoaderEvent += (sender, e) => Print("StartLoaderEvent", Names(SystemView.SelectedNetNodes));
			SystemView.WinkEvent += (sender, e) => Print("WinkEvent", e.WinkEventType);

			SystemView.SetSystemViewDevView();
			SystemView.SetupViewMode();
		}

		public SystemView SystemView { get; private set; }

		/// <summary>
		/// An Ethernet network of three devices, one a group member and one repeating another's
		/// handle (so two answered at one address); a OneWire network with a disconnected device and an NGIN device; an IP-device
		/// network; an offline network with one offline device.
		/// </summary>
		public void AddSampleSystem()
		{
			// Network gives each network an empty cNetwork, and Node appends devices to it.
			var ethernet = Network("Ethernet", NetworkTransportTypes.Ethernet, "eth0");
			var grouped = Node(ethernet, "Amp Left", "AMP-2", 2, 0x00010001);
			// Slot 0 is group number 1. AllParamCategories marks Amp Left as a device-group member
			// on the node only; no cGroup is created here.
			grouped.SetGroupParamCategories(0, cGroup.AllParamCategories);
			Node(ethernet, "Amp Right", "AMP-2", 2, 0x00010002);
			Node(ethernet, "Amp Copy", "AMP-2", 2, 0x00010002);
			// The Ethernet network goes in through EthernetNodeVnet and AddEthernetBar, not
			// through AddNetwork like the others.
			SystemView.EthernetNodeVnet = ethernet;
			SystemView.AddEthernetBar();
			SystemView.DevicesDiscoveredSameIPAddress = true;

			var oneWire = Network("Stage", NetworkTransportTypes.OneWire, "COM1");
			// Node set Connected to true, so this overrides it.
			Node(oneWire, "Monitor Amp", "AMP-1", 1, 0x00020001).Connected = false;
			var ngin = Node(oneWire, "NGIN Rack", "NGIN", 5, 0x00020002);
			ngin.IsNgin = true;
			ngin.ModuleNames.AddRange(new[] { "Main L", "Main R", "Sub", "Fill" });
			ngin.DeviceInfo.NumIns = 4;
			// Module 1 (Main R) is recorded as a member of group 1 in slot 0.
			ngin.SetGroupModuleMembership(0, 1, true);
			// Main L (0) and Sub (2) get a reply byte of 1 from OnRouteMessage, and Main R and
			// Fill get 0.
			_routedModules.Add(new NetNodeModule(ngin, 0));
			_routedModules.Add(new NetNodeModule(ngin, 2));
			SystemView.AddNetwork(oneWire);

			var ipDevices = Network("IP Devices", NetworkTransportTypes.IpDevice, "ip");
			Node(ipDevices, "Processor", "DSP-8", 8, 0x00030001);
			SystemView.AddNetwork(ipDevices);

			var offline = Network("Offline", NetworkTransportTypes.OneWire, "offline");
			offline.OfflineNetwork = true;
			// With no cNetwork, Node cannot add devices here, and the loop below leaves this
			// network out.
			offline.AssignedNetwork = null;
			SystemView.AddNetwork(offline);

			foreach (cVirtualNet vnet in new[] { ethernet, oneWire, ipDevices })
			{
				SystemView.SetNodeConnected(vnet, true);
				SystemView.AddBars(vnet);
			}

			// This node belongs to no network and gets its bars only through AddOfflineBars.
			var offlineNode = new cNetNode { DeviceName = "Spare Amp", ModelName = "AMP-2", Model = 2, DeviceHandle = 0x00040001, OfflineDevice = true, IsNgin = true };
			offlineNode.ModuleNames.AddRange(new[] { "In A", "In B" });
			offlineNode.DeviceInfo.NumIns = 2;
			// Device view gives one bar for the whole device. Otherwise there is one bar per
			// module, with indices 0 and 1 for its two module names.
			if (cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView)
			{
				SystemView.AddOfflineBars(new NetNodeModule(offlineNode));
			}
			else
			{
				SystemView.AddOfflineBars(new NetNodeModule(offlineNode, 0));
				SystemView.AddOfflineBars(new NetNodeModule(offlineNode, 1));
			}
		}

		public static cVirtualNet Network(string name, NetworkTransportTypes transportType, string portname)
		{
			return new cVirtualNet
			{
				Networkname = name,
				NetTransportType = transportType,
				Portname = portname,
				NetworkType = NetworkCreationType.Discovered,
				AssignedNetwork = new cNetwork()
			};
		}

		/// <summary>
		/// Every node starts connected, with properties received and alarm disabling supported.
		/// vnet must have an AssignedNetwork, or the Add fails.
		/// </summary>
		public static cNetNode Node(cVirtualNet vnet, string name, string modelName, uint model, uint handle)
		{
			var netNode = new cNetNode
			{
				DeviceName = name,
				ModelName = modelName,
				Model = model,
				DeviceHandle = handle,
				GotDeviceProperties = true,
				Connected = true,
				AlarmLevelDisableSupported = true
			};
			vnet.AssignedNetwork.NetNodes.Add(netNode);
			return netNode;
		}

		private static string Names(IEnumerable<cNetNode> netNodes)
		{
			// Names keep their input order, and an empty sequence gives an empty string.
			return string.Join(", ", netNodes.Select(netNode => netNode.DeviceName));
		}

		private static void Print(string eventName, object arguments)
		{
			Console.WriteLine("{0}: {1}", eventName, arguments);
		}

		/// <summary>
		/// Index -1 asks for a new group in the first free slot: one never used, or emptied.
		/// </summary>
		private void OnCreateGroup(object sender, int groupIndex, out cGroup newGroup)
		{
			// The caller gets null when every slot holds a group that still has members.
			newGroup = null;
			if (groupIndex < 0)
			{
				// For example, if slot 0 holds a group with members and slot 1 is null, index 1 is
				// chosen and the new group is number 2.
				groupIndex = Array.FindIndex(cGrouping.Groups, group => group == null || group.NetNodeModules.Count == 0);
				if (groupIndex < 0)
				{
					return;
				}
				// An emptied group is dropped here so that the check below builds a fresh one in
				// its slot.
				cGrouping.Groups[groupIndex] = null;
			}

			if (cGrouping.Groups[groupIndex] == null)
			{
				// The group type follows the view mode: module view makes an NGIN group.
				GroupTypes groupType = cNetNode.ViewModeNowOrRequested() == DevicesViewType.ModuleView ? GroupTypes.NGINGroup : GroupTypes.DeviceGroup;
				// The number is index + 1, so index 1 gives group 2, named "Group 2".
				cGrouping.Groups[groupIndex] = new cGroup(groupIndex + 1, groupType) { GroupName = "Group " + (groupIndex + 1) };
			}
			newGroup = cGrouping.Groups[groupIndex];
			Print("CreateGroupEvent", newGroup.GroupNumber);
		}

		private bool OnLaunchPanel(object sender, LaunchPanelEventArgs e)
		{
			NetNodeModule module = e.NetNodeModule;
			cNetNode netNode = module.NetNode;
			Print("LaunchPanelEvent", netNode.DeviceName + (module.ModuleIndex.HasValue ? " module " + module.ModuleIndex : string.Empty));

			// Each module has one panel, kept by the node's view strategy. A new panel is made and
			// registered only when none is found.
			var panel = netNode.NetNodeViewStrat.GetPanel(module) as ctlControlPanelBase;
			if (panel == null)
			{
				panel = new ctlControlPanelBase { DeviceName = netNode.DeviceName, ModelName = netNode.ModelName, Connected = netNode.Connected };
				netNode.NetNodeViewStrat.AddPanel(module, panel);
				// The handler is attached only when the panel is created, so a relaunch does not
				// add it twice.
				panel.VisibleChanged += (o, args) =>
				{
					// A closed panel of an offline device takes its bars with it.
					if (panel.Dismissed && netNode.OfflineDevice)
					{
						SystemView.RemovePanel(panel, false, true);
					}
				};
			}
			// A panel the user closed was only hidden and marked dismissed, so a relaunch marks it
			// open again.
			panel.Dismissed = false;
			// With ShowIt false, the panel is still attached and marked launched, but stays
			// hidden.
			if (e.ShowIt)
			{
				panel.Show();
			}
			SystemView.AttachPanel(panel, netNode);
			netNode.SetPanelLaunched(true, module.ModuleIndex);
			return true;
		}

		/// <summary>
		/// Answers a bar's request as its device would: the first data byte says whether the
		/// module's outputs are routed.
		/// </summary>
		private void OnRouteMessage(object sender, RouteMessageEventArgs e)
		{
			sMsg request = e.Msg;
			Print("RouteMessageEvent", request.Source.ToString("X") + " -> " + request.Destination.ToString("X8"));
			// The first data byte is the module index, and empty data means the whole device. For
			// example, Data {2} sent to 0x00020002 matches NGIN Rack's module 2, so the reply byte
			// is 1.
			uint? moduleIndex = request.Data.Length > 0 ? request.Data[0] : (uint?)null;
			// The lookup builds a new NetNodeModule, so it finds a match only through
			// NetNodeModule's equality.
			bool routed = SystemView.NetNodes.Any(netNode => netNode.DeviceHandle == request.Destination
				&& _routedModules.Contains(new NetNodeModule(netNode, moduleIndex)));
			// The reply swaps source and destination and goes back into the view through UseMsg.
			var reply = new sMsg { Source = request.Destination, Destination = request.Source, Data = new[] { (byte)(routed ? 1 : 0) } };
			SystemView.UseMsg(reply);
		}

		private void OnUpdateGroupPanel(cGroup group, bool paramType, bool showit)
		{
			Print("UpdateGroupPanelEvent", group.GroupNumber);
			// A Panel that is not a ctlControlPanelBase counts as none and is replaced.
			var panel = group.Panel as ctlControlPanelBase;
			if (panel == null)
			{
				// A non-null GroupType is what marks this as a group panel and not a device panel.
				panel = new ctlControlPanelBase { Group = group, GroupType = group.GroupType };
				group.Panel = panel;
				panel.VisibleChanged += (o, args) =>
				{
					// A closed device group panel is forgotten, so the next launch makes a new one; a
					// module group keeps its panel, which the next update shows again.
					if (panel.Dismissed)
					{
						SystemView.RemovePanel(panel, false, true);
					}
				};
			}
			// This runs on every update, but the DeviceName setter raises NameEvent only when the
			// name actually changes.
			panel.DeviceName = group.GroupName;
			// Dismissed is cleared only when the panel is shown, so an update with showit false
			// leaves a dismissed panel hidden.
			if (showit)
			{
				panel.Dismissed = false;
				panel.Show();
			}
			SystemView.UpdateGroupBars();
		}
	}
}
