using System;
using System.Windows.Forms;
using Grouping;
using ObcomLib;

namespace SystemViewLib
{
	/// <summary>
	/// A group's bar in the groups panel, over the bars of its members. Member bars are joined to
	/// the SystemView like device bars, and share the handle of the member's device bar, so
	/// replies to that bar reach them too.
	/// </summary>
	public class GroupRootBar : SystemViewBarContainer
	{
		private readonly GroupsBar _groupsBar;

		private readonly SystemView _systemView;

		public GroupRootBar(ExpandContractDelegate expandContract, cGroup group, SystemView systemView, GroupsBar groupsBar)
			: base(expandContract, null)
		{
			Group = group;
			_systemView = systemView;
			_groupsBar = groupsBar;
			foreach (NetNodeModule module in group.NetNodeModules)
			{
				AddMemberBar(module);
			}
			UpdateGroupText();
		}

		public event EventHandler LaunchPanelEvent;

		public cGroup Group { get; private set; }

		public void UpdateGroupText()
		{
			Text = string.Format("{0}: {1}", Group.GroupNumber, Group.GroupName);
		}

		/// <summary>
		/// Adds a member's bar, and puts it in the groups panel once this bar is there.
		/// </summary>
		internal void AddMemberBar(NetNodeModule module)
		{
			var bar = new DeviceGroupBar(module) { Visible = _groupsBar.BarExpanded && BarExpanded };
			SystemViewBarBase deviceBar = _systemView.SystemViewStrat.FindBar(module);
			if (deviceBar != null)
			{
				bar.BarHandle = deviceBar.BarHandle;
			}
			bar.BarFocusedEvent += _systemView.OnBarFocusedEvent;
			bar.MouseDoubleClick += _systemView.devbar_MouseDoubleClick;
			ChildBars.Add(bar);
			if (Parent != null)
			{
				Parent.Controls.Add(bar);
			}
		}

		internal void RemoveMemberBar(SystemViewBarBase bar)
		{
			ChildBars.Remove(bar);
			if (bar.Parent != null)
			{
				bar.Parent.Controls.Remove(bar);
			}
			bar.Dispose();
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			if (LaunchPanelEvent != null)
			{
				LaunchPanelEvent(this, EventArgs.Empty);
			}
		}
	}
}
