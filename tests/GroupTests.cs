/*
 * Drives device groups through the on-screen host form as a user would, then checks the group
 * bars, the view's events and the group bits stored on each node. Each Harness clears the static
 * cGrouping.Groups table, and roots are read from the static SystemView.GroupsBar, so each test
 * sees only the groups it makes. Group index n on a node shows as group n+1: index 0 is "1: …" and
 * index 2 is "3: Group 3".
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Grouping;
using ObcomLib;
using Xunit;

namespace SystemViewLib.Tests
{
	public class GroupTests
	{
		[Fact]
		public void DeviceGroupsAreCreatedFilledRenamedShownAndDeleted()
		{
			using (var harness = new Harness())
			{
				cVirtualNet stage = harness.AddNetwork("Stage", NetworkTransportTypes.OneWire, "A", "B", "C");
				// Every handler appends to one list, so the final assertion checks both which
				// events fired and their order.
				var raised = new List<string>();
				harness.View.UpdateGroupPanelEvent += (group, paramType, showIt) => raised.Add("panel " + group.GroupNumber);
				harness.View.ChangeGroupEvent += (group, modules, add) => raised.Add("change " + group.GroupNumber + " " + string.Join(",", modules.Select(module => module.NetNode.DeviceName)));
				harness.View.RenameGroupEvent += (number, name) => raised.Add("rename " + number + " " + name);
				harness.View.GroupsBarExpandedContractedEvent += (sender, e) => raised.Add("groups bar");

				harness.Click(harness.Bar("A"));
				// Ctrl is held through xdotool so B joins A in the selection, and the group
				// created from the menu holds both.
				harness.Click(harness.Bar("B"), keys: "ctrl");
				Harness.Item(harness.RightClick(harness.Bar("B")), "Create New Device Group").PerformClick();
				GroupRootBar root = SystemView.GroupsBar.GroupRootBars.Single();
				harness.Click(harness.Bar("C"));
				// Dropping C adds it to the existing group, and this is the only step that raises
				// ChangeGroupEvent, naming just C.
				Harness.Drop(root, harness.Bar("C"));
				Assert.Equal(new[] { "A", "B", "C" }, root.ChildBars.Select(bar => bar.Text));
				// Group 1 is stored at index 0 on each node, so all three nodes now carry every
				// parameter category there.
				Assert.All(stage.AssignedNetwork.NetNodes, node => Assert.Equal(cGroup.AllParamCategories, node.GetGroupParamCategories(0)));

				harness.Click(harness.Bar("A"));
				// The answer is armed before the drop because a modal dialog would block the next
				// line; Cancel leaves the single group in place.
				Harness.AnswerDialog("Cancel");
				Harness.Drop(SystemView.GroupsBar, harness.Bar("A"));
				Assert.Single(SystemView.GroupsBar.GroupRootBars);

				((ControlPanelLib.ctlControlPanelBase)root.Group.Panel).Close();
				harness.DoubleClick(root);
				Harness.AnswerDialog("OK", dialog => dialog.Controls.OfType<TextBox>().Single().Text = "Front");
				Harness.Item(harness.RightClick(root), "Rename Group").PerformClick();
				Assert.Equal("1: Front", root.Text);

				// Hiding the groups bar and showing it again each raise the expanded/contracted
				// event, giving the two "groups bar" entries.
				harness.View.ShowGroupsBar(false);
				Assert.False(root.Visible);
				harness.View.ShowGroupsBar(true);
				Harness.Item(harness.RightClick(root), "Delete Group").PerformClick();

				Assert.Equal(new[] { "panel 1", "change 1 C", "panel 1", "rename 1 Front", "groups bar", "groups bar" }, raised);
				Assert.Empty(SystemView.GroupsBar.GroupRootBars);
				Assert.True(root.IsDisposed);
				// Deleting the group sets each node's index-0 categories back to 0.
				Assert.All(stage.AssignedNetwork.NetNodes, node => Assert.Equal(0u, node.GetGroupParamCategories(0)));
			}
		}

		[Fact]
		public void AddBarsRebuildsGroupsFromTheMembershipsStoredOnNodes()
		{
			using (var harness = new Harness())
			{
				// Nodes get fixed handles and their memberships before AddNetwork and AddBars, so
				// the groups come only from what the nodes store.
				cVirtualNet stage = SystemViewExample.HostForm.Network("Stage", NetworkTransportTypes.OneWire, "COM1");
				cNetNode a = Harness.Node(stage, "A", 1);
				cNetNode b = Harness.Node(stage, "B", 2);
				a.SetGroupParamCategories(0, cGroup.AllParamCategories);
				a.SetGroupParamCategories(2, cGroup.AllParamCategories);
				b.SetGroupParamCategories(2, cGroup.AllParamCategories);
				harness.View.AddNetwork(stage);
				harness.View.AddBars(stage);

				// Indices 0 and 2 give groups 1 and 3; A is in both and B only in 3, hence the
				// children A, A, B.
				Assert.Equal(new[] { "1: Group 1", "3: Group 3" }, SystemView.GroupsBar.GroupRootBars.Select(bar => bar.Text));
				Assert.Equal(new[] { "A", "A", "B" }, SystemView.GroupsBar.GroupRootBars.SelectMany(bar => bar.ChildBars).Select(bar => bar.Text));
			}
		}

		[Fact]
		public void GroupMenuShowsRenameForOneGroupAndDeletesOnlyInDeviceView()
		{
			using (var harness = new Harness())
			{
				cVirtualNet stage = SystemViewExample.HostForm.Network("Stage", NetworkTransportTypes.OneWire, "COM1");
				Harness.Node(stage, "A", 1).SetGroupParamCategories(0, cGroup.AllParamCategories);
				Harness.Node(stage, "B", 2).SetGroupParamCategories(1, cGroup.AllParamCategories);
				harness.View.AddNetwork(stage);
				harness.View.AddBars(stage);
				GroupRootBar[] roots = SystemView.GroupsBar.GroupRootBars.ToArray();

				harness.Click(roots[0]);
				Assert.Equal(new[] { "Delete Group", "Rename Group" }, Harness.Visible(harness.RightClick(roots[0])));
				harness.Click(roots[1], keys: "ctrl");
				// Ctrl-clicking a second group leaves only the plural Delete Groups.
				Assert.Equal(new[] { "Delete Groups" }, Harness.Visible(harness.RightClick(roots[1])));
			}

			// Module view has group roots with no network added, and its menu keeps Rename Group
			// but has no delete item.
			using (var harness = new Harness(modules: true))
			{
				GroupRootBar root = SystemView.GroupsBar.GroupRootBars.First();
				harness.Click(root);
				Assert.Equal(new[] { "Rename Group" }, Harness.Visible(harness.RightClick(root)));
			}
		}
	}
}
