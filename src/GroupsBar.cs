using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ControlPanelLib;
using Grouping;
using ObcomLib;
using StackLib;

namespace SystemViewLib
{
	/// <summary>
	/// The groups header in the scrollable panel. It keeps the group root bars, lays them and
	/// their members out in the groups panel below it, and shows or hides them all.
	/// </summary>
	public class GroupsBar : SystemViewBarContainer
	{
		private readonly Panel _groupsPanel;

		private readonly SystemView _systemView;

		private GroupsBar(SystemView systemView, Panel groupsPanel, ExpandContractDelegate expandContract)
			: base(expandContract, null)
		{
			_systemView = systemView;
			_groupsPanel = groupsPanel;
			AllowDrop = true;
		}

		public IEnumerable<GroupRootBar> GroupRootBars
		{
			get
			{
				return ChildBars.OfType<GroupRootBar>();
			}
		}

		/// <summary>
		/// True when a group has a panel that is not dismissed.
		/// </summary>
		public bool HasLaunchedDeviceGroups
		{
			get
			{
				return GroupRootBars.Select(rootBar => rootBar.Group.Panel).Any(panel => panel != null
					&& !(panel is ctlControlPanelBase && ((ctlControlPanelBase)panel).Dismissed));
			}
		}

		public static GroupsBar Factory(SystemView systemView, Panel groupsPanel, ExpandContractDelegate expandContract)
		{
			return new GroupsBar(systemView, groupsPanel, expandContract);
		}

		#region Group root bars

		public void AddGroupRootBar(GroupRootBar groupRootBar)
		{
			ChildBars.Add(groupRootBar);
		}

		public void AddGroupRootBarToPanel(Panel panel, GroupRootBar groupRootBar)
		{
			panel.Controls.Add(groupRootBar);
			foreach (SystemViewBarBase bar in groupRootBar.ChildBars)
			{
				panel.Controls.Add(bar);
			}
		}

		/// <summary>
		/// Removes the root and member bars and empties the group; with clearNodes the membership
		/// stored on the nodes is cleared too.
		/// </summary>
		public void DeleteGroup(GroupRootBar groupRootBar, bool clearNodes)
		{
			if (groupRootBar == null)
			{
				return;
			}

			cGroup group = groupRootBar.Group;
			if (clearNodes)
			{
				group.UpdateUiData(group.NetNodeModules, false);
			}
			group.NetNodeModules.Clear();
			RemoveGroupRootBar(groupRootBar);
			SortGroupRootBars();
		}

		public GroupRootBar FindGroupRootBar(DeviceGroupBar bar)
		{
			return bar == null ? null : GroupRootBars.FirstOrDefault(rootBar => rootBar.ChildBars.Contains(bar));
		}

		/// <summary>
		/// Forgets the panel of the group with that number.
		/// </summary>
		public void GroupsPanelRemoved(int groupNumber)
		{
			foreach (GroupRootBar rootBar in GroupRootBars.Where(rootBar => rootBar.Group.GroupNumber == groupNumber))
			{
				rootBar.Group.Panel = null;
			}
		}

		public void RemoveAllGroupBars()
		{
			foreach (GroupRootBar rootBar in GroupRootBars.ToList())
			{
				RemoveGroupRootBar(rootBar);
			}
			SortGroupRootBars();
		}

		/// <summary>
		/// Removes the member bars of the network's nodes, and closes the panels of their groups.
		/// </summary>
		public void RemoveDeviceGroupBarsAndPanels(NetworkBar networkBar)
		{
			foreach (cGroup group in RemoveMemberBars(networkBar).Where(group => group.Panel != null))
			{
				group.Panel.Dispose();
				group.Panel = null;
			}
		}

		/// <summary>
		/// Removes the member bars of the network's nodes.
		/// </summary>
		public void RemoveGroupRootBars(NetworkBar networkBar)
		{
			RemoveMemberBars(networkBar);
		}

		/// <summary>
		/// Lays the root bars out by GroupNumber, each followed by its members when expanded, and
		/// sizes the groups panel to them.
		/// </summary>
		public void SortGroupRootBars()
		{
			int y = SystemView.BarMargin;
			foreach (GroupRootBar rootBar in GroupRootBars.OrderBy(rootBar => rootBar.Group.GroupNumber))
			{
				rootBar.Visible = BarExpanded;
				rootBar.Location = new Point(SystemView.BarMargin, y);
				rootBar.Width = _groupsPanel.ClientSize.Width - (2 * SystemView.BarMargin);
				bool showMembers = BarExpanded && rootBar.BarExpanded;
				if (BarExpanded)
				{
					y += rootBar.Height - 1 + SystemView.BarMargin;
				}
				foreach (SystemViewBarBase bar in rootBar.ChildBars)
				{
					bar.Visible = showMembers;
					if (showMembers)
					{
						bar.Location = new Point(SystemView.BarMargin + SystemView.GroupRootBarIndendation, y);
						y += bar.Height - 1 + SystemView.BarMargin;
					}
				}
			}
			_groupsPanel.Height = y;
		}

		#endregion

		#region Members

		/// <summary>
		/// Adds the modules that are not yet members to the group, stores the membership on their
		/// nodes and gives each a bar under the group's root bar.
		/// </summary>
		public void AddNodesToGroup(cGroup group, List<NetNodeModule> netNodeModules)
		{
			List<NetNodeModule> added = netNodeModules.Where(module => !group.NetNodeModules.Contains(module)).ToList();
			group.AddNetNodes(added);
			group.UpdateUiData(added, true);

			GroupRootBar rootBar = GroupRootBars.FirstOrDefault(bar => bar.Group == group);
			if (rootBar != null)
			{
				foreach (NetNodeModule module in added)
				{
					rootBar.AddMemberBar(module);
				}
			}
			_systemView.CallChangeGroupEvent(group, netNodeModules, true);
		}

		public void AppendSelectedBars(ref List<SystemViewBarBase> selectedBars)
		{
			selectedBars.AddRange(_groupsPanel.Controls.OfType<SystemViewBarBase>().Where(bar => bar.BarFocused));
		}

		/// <summary>
		/// True when some module is already a member of a group.
		/// </summary>
		public bool FindDevices(List<NetNodeModule> netNodeModules)
		{
			return GroupRootBars.Any(rootBar => rootBar.Group.NetNodeModules.Any(netNodeModules.Contains));
		}

		public void RemoveNodesFromGroup(cGroup group, List<NetNodeModule> netNodeModules)
		{
			group.RemoveNetNodes(netNodeModules);
			group.UpdateUiData(netNodeModules, false);

			foreach (GroupRootBar rootBar in GroupRootBars.Where(bar => bar.Group == group))
			{
				foreach (SystemViewBarBase bar in rootBar.ChildBars.Where(bar => netNodeModules.Contains(bar.NetNodeModule)).ToList())
				{
					rootBar.RemoveMemberBar(bar);
				}
			}
			SortGroupRootBars();
			_systemView.CallChangeGroupEvent(group, netNodeModules, false);
		}

		public void SetBarName()
		{
			Text = cNetNode.ViewModeNowOrRequested() == DevicesViewType.DeviceView ? Strings.DeviceGroups : Strings.ModuleGroups;
		}

		/// <summary>
		/// Offers the message to every member bar.
		/// </summary>
		public new void UseMsg(sMsg msg)
		{
			foreach (SystemViewBarBase bar in GroupRootBars.SelectMany(rootBar => rootBar.ChildBars))
			{
				bar.UseMsg(msg);
			}
		}

		#endregion

		/// <summary>
		/// The root bars are shown or hidden when the expand delegate lays the view out again.
		/// </summary>
		protected override void OnBarExpandedChanged()
		{
			_systemView.RequestBarExpandCollapse();
		}

		private void RemoveGroupRootBar(GroupRootBar rootBar)
		{
			foreach (SystemViewBarBase bar in rootBar.ChildBars.ToList())
			{
				rootBar.RemoveMemberBar(bar);
			}
			ChildBars.Remove(rootBar);
			if (rootBar.Parent != null)
			{
				rootBar.Parent.Controls.Remove(rootBar);
			}
			rootBar.Dispose();
		}

		/// <summary>
		/// Removes the member bars of the network's nodes and returns the groups they were in.
		/// </summary>
		private List<cGroup> RemoveMemberBars(NetworkBar networkBar)
		{
			var netNodes = networkBar.ChildBars.Where(bar => bar != null).Select(bar => bar.NetNodeModule.NetNode).ToList();
			var groups = new List<cGroup>();
			foreach (GroupRootBar rootBar in GroupRootBars)
			{
				foreach (SystemViewBarBase bar in rootBar.ChildBars.Where(bar => netNodes.Contains(bar.NetNodeModule.NetNode)).ToList())
				{
					rootBar.RemoveMemberBar(bar);
					if (!groups.Contains(rootBar.Group))
					{
						groups.Add(rootBar.Group);
					}
				}
			}
			SortGroupRootBars();
			return groups;
		}
	}
}
