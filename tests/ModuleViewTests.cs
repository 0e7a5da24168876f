/*
 * Tests the module view, where each NGIN device's inputs become module bars named "device: input",
 * other devices are counted in one "unsupported" bar, and twelve groups appear. The Stage helper
 * builds a OneWire network with one NGIN node of handle 4 whose NumIns matches its input names.
 * Bars sort by name in descending order: the inputs Main and Sub show as Sub, then Main.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ControlPanelLib;
using Grouping;
using ObcomLib;
using PodConst;
using StackLib;
using SystemViewExample;
using Xunit;

namespace SystemViewLib.Tests
{
	public class ModuleViewTests
	{
		[Fact]
		public void ModuleViewShowsTwelveGroupsAModuleBarPerInputAndCountsTheRest()
		{
			using (var harness = new Harness(modules: true))
			{
				cVirtualNet stage = Stage(harness, "Rack", "Main", "Sub");
				Harness.Node(stage, "Plain", 7);
				// Plain and Other are not NGIN, so they collapse into "2 unsupported device(s)",
				// which is listed ahead of the module bars.
				Harness.Node(stage, "Other", 8);
				harness.Show(stage);

				Assert.Equal(Enumerable.Range(1, 12).Select(i => i + ": Group " + i), SystemView.GroupsBar.GroupRootBars.Select(bar => bar.Text));
				Assert.Equal(new[] { "2 unsupported device(s)", "Rack: Sub", "Rack: Main" }, harness.View.FindNetworkBar(stage).ChildBars.Select(bar => bar.Text));
				Assert.All(harness.View.FindNetworkBar(stage).ChildBars, bar => Assert.True(bar.Visible));
			}
		}

		[Fact]
		public void BarsAskUnderTheirHandlesAndRepliesReachModuleAndGroupBars()
		{
			// When online, each module bar sends its request under its own BarHandle, so a reply
			// can be addressed back to that bar.
			using (var harness = new Harness(modules: true, online: true))
			{
				var requests = new List<sMsg>();
				harness.View.RouteMessageEvent += (sender, e) => requests.Add(e.Msg);
				cVirtualNet stage = Stage(harness, "Rack", "In 1", "In 2");
				cNetNode rack = stage.AssignedNetwork.NetNodes[0];
				// Group index 0 with module 1 makes input In 2 the member of group 1.
				rack.SetGroupModuleMembership(0, 1, true);
				harness.Show(stage);
				var first = (ModuleBar)harness.Bar(rack, 0);
				var second = (ModuleBar)harness.Bar(rack, 1);

				Assert.Equal(new[] { first.BarHandle, second.BarHandle }, requests.Select(msg => msg.Source));
				Assert.NotEqual(first.BarHandle, second.BarHandle);
				Assert.All(requests, msg => Assert.Equal(rack.DeviceHandle, msg.Destination));
				// Each request carries a single byte, the module index: 0 for In 1 and 1 for In 2,
				// and both bars stay hidden until a reply arrives.
				Assert.Equal(new byte[] { 0, 1 }, requests.Select(msg => msg.Data.Single()));
				Assert.False(first.Visible || second.Visible);

				// A reply byte of 1 marks the first module's outputs as routed and, after the sort
				// wait, shows the bar; the second bar has had no reply and stays hidden.
				harness.View.UseMsg(new sMsg { Source = rack.DeviceHandle, Destination = first.BarHandle, Data = new byte[] { 1 } });
				Harness.Sorted();
				Assert.True(first.HasOutputsRouted.Value && first.Visible);
				Assert.False(second.Visible);

				rack.AlarmsLevelDisable = true;
				// The reply also reaches In 2's bar in group 1, whose text picks up the rack's
				// ignored-incidents flag.
				harness.View.UseMsg(new sMsg { Source = rack.DeviceHandle, Destination = second.BarHandle, Data = new byte[] { 0 } });
				SystemViewBarBase member = SystemView.GroupsBar.GroupRootBars.First().ChildBars.Single();
				Assert.Equal("Rack: In 2 (incidents ignored)", member.Text);
			}
		}

		[Fact]
		public void ModulesDroppedOnAGroupShowUnderItAndShareItsOnePanel()
		{
			using (var harness = new Harness(modules: true))
			{
				cVirtualNet stage = Stage(harness, "Rack", "In 1", "In 2");
				cNetNode rack = stage.AssignedNetwork.NetNodes[0];
				harness.Show(stage);
				GroupRootBar[] roots = SystemView.GroupsBar.GroupRootBars.ToArray();
				foreach (uint index in new uint[] { 0, 1 })
				{
					harness.Click(harness.Bar(rack, index));
					Harness.Drop(roots[1], harness.Bar(rack, index));
				}

				// Both drops share one control panel for group 2 instead of opening one per
				// module.
				Assert.Single(Application.OpenForms.OfType<ctlControlPanelBase>(), panel => panel.Group == roots[1].Group);
				Assert.Equal(2, roots[1].ChildBars.Count);
				// The members lie between group 2's root and group 3's root, so they are laid out
				// under their group.
				Assert.All(roots[1].ChildBars, bar => Assert.True(bar.Visible && bar.Top > roots[1].Top && bar.Top < roots[2].Top));
			}
		}

		[Fact]
		public void ModulesSortByDeviceThenInputNameOrByInputName()
		{
			using (var harness = new Harness(modules: true))
			{
				var sortTypes = new List<TreeSortTypes>();
				harness.View.ChangeModulesViewSortTypeEvent += sortType => sortTypes.Add(sortType);
				cVirtualNet stage = Stage(harness, "Rack A", "Zeta", "Alpha");
				cNetNode rackB = Harness.Node(stage, "Rack B", 9);
				rackB.IsNgin = true;
				rackB.DeviceInfo.NumIns = 1;
				rackB.ModuleNames.Add("Mid");
				NetworkBar bar = harness.Show(stage);
				// The device-name sort goes in descending order by device, then by input: Rack B:
				// Mid, then Rack A's Zeta and Alpha.
				Assert.Equal(new[] { "Rack B: Mid", "Rack A: Zeta", "Rack A: Alpha" }, bar.ChildBars.Select(child => child.Text));

				harness.Click(bar);
				Harness.Item(Harness.Item(harness.RightClick(bar), "Sort"), "Input Name").PerformClick();
				Harness.Sorted();

				// The input-name sort ignores the device: Zeta, Mid, Alpha; the choice is reported
				// once, as BarName.
				Assert.Equal(new[] { "Rack A: Zeta", "Rack B: Mid", "Rack A: Alpha" }, bar.ChildBars.Select(child => child.Text));
				Assert.Equal(TreeSortTypes.BarName, sortTypes.Single());
				Assert.True(Harness.Item(Harness.Item(harness.RightClick(bar), "Sort"), "Input Name").Checked);
			}
		}

		[Fact]
		public void BarsAndGroupsAreRemovedAndTheViewRebuiltInTheOtherMode()
		{
			using (var harness = new Harness())
			{
				cVirtualNet stage = Stage(harness, "Rack", "In 1", "In 2");
				// Amp is not NGIN, and it belongs to group 1 in device view.
				Harness.Node(stage, "Amp", 5).SetGroupParamCategories(0, cGroup.AllParamCategories);
				harness.View.AddNetwork(stage);
				harness.View.AddBars(stage);
				NetworkBar bar = harness.View.FindNetworkBar(stage);

				harness.View.RemoveAllBars();
				harness.View.RemoveAllGroupBars();
				Assert.Empty(harness.View.SystemViewStrat.SystemViewBars);
				Assert.Empty(bar.ChildBars);
				Assert.Empty(SystemView.GroupsBar.GroupRootBars);

				// The static groups table is cleared and the static view type is set before the
				// view is reset and rebuilt in module view.
				Array.Clear(cGrouping.Groups, 0, cGrouping.Groups.Length);
				cNetNode.DevicesViewType = DevicesViewType.ModuleView;
				harness.View.SetSystemViewDevView();
				harness.View.SetupViewMode();
				harness.View.AddBars(stage);
				Harness.Sorted();
				// Amp is now counted as the one unsupported device, and the twelve module groups
				// appear.
				Assert.Equal(new[] { "1 unsupported device(s)", "Rack: In 2", "Rack: In 1" }, bar.ChildBars.Select(child => child.Text));
				Assert.Equal(12, SystemView.GroupsBar.GroupRootBars.Count());
				Assert.Equal(new[] { "Device Name", "Input Name" }, Harness.Item(harness.RightClick(bar), "Sort").MenuItems.Cast<System.Windows.Forms.MenuItem>().Select(item => item.Text));

				harness.Click(bar);
				// With the network bar selected, its children and the view's nodes are removed.
				harness.View.RemoveNetworkElements();
				Assert.Empty(bar.ChildBars);
				Assert.Empty(harness.View.NetNodes);
			}
		}

		/// <summary>
		/// A OneWire network with one NGIN device of the given inputs, not yet added.
		/// </summary>
		private static cVirtualNet Stage(Harness harness, string rackName, params string[] inputs)
		{
			cVirtualNet stage = HostForm.Network("Stage", NetworkTransportTypes.OneWire, "COM1");
			cNetNode rack = Harness.Node(stage, rackName, 4);
			rack.IsNgin = true;
			rack.DeviceInfo.NumIns = (uint)inputs.Length;
			rack.ModuleNames.AddRange(inputs);
			return stage;
		}
	}
}
