using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ObcomLib;

namespace Grouping
{
	/// <summary>
	/// A numbered group of devices (device view) or of NGIN modules (module view). Membership is
	/// also stored on each member node, in slot GroupNumber - 1.
	/// </summary>
	public class cGroup
	{
		/// <summary>
		/// Stored on a node that is a member of a device group: it shares all its categories.
		/// </summary>
		public const uint AllParamCategories = uint.MaxValue;

		public cGroup(int groupNumber, GroupTypes groupType)
		{
			GroupNumber = groupNumber;
			GroupType = groupType;
			GroupName = string.Empty;
			NetNodeModules = new List<NetNodeModule>();
		}

		public string GroupName { get; set; }

		/// <summary>
		/// 1-based.
		/// </summary>
		public int GroupNumber { get; private set; }

		public GroupTypes GroupType { get; private set; }

		public List<NetNodeModule> NetNodeModules { get; private set; }

		public Control Panel { get; set; }

		public void AddNetNodes(List<NetNodeModule> netNodeModules)
		{
			foreach (NetNodeModule module in netNodeModules.Where(module => !NetNodeModules.Contains(module)))
			{
				NetNodeModules.Add(module);
			}
		}

		public void RemoveNetNodes(List<NetNodeModule> netNodeModules)
		{
			NetNodeModules.RemoveAll(netNodeModules.Contains);
		}

		/// <summary>
		/// Orders the members primary first. With setPrimary, a group without a primary member
		/// makes its first member primary.
		/// </summary>
		public void SortPrimary(bool setPrimary)
		{
			int slot = GroupNumber - 1;
			List<NetNodeModule> sorted = NetNodeModules.OrderBy(module => module.NetNode.GetGroupPrimary(slot) ? 0 : 1).ToList();

			if (setPrimary && sorted.Count > 0 && !sorted[0].NetNode.GetGroupPrimary(slot))
			{
				sorted[0].NetNode.SetGroupPrimary(slot, true);
			}
			NetNodeModules.Clear();
			NetNodeModules.AddRange(sorted);
		}

		/// <summary>
		/// Writes (add) or clears the membership stored on each module's node.
		/// </summary>
		public void UpdateUiData(List<NetNodeModule> netNodeModules, bool add)
		{
			int slot = GroupNumber - 1;
			foreach (NetNodeModule module in netNodeModules)
			{
				if (module.ModuleIndex.HasValue)
				{
					module.NetNode.SetGroupModuleMembership(slot, module.ModuleIndex.Value, add);
				}
				else
				{
					module.NetNode.SetGroupParamCategories(slot, add ? AllParamCategories : 0);
				}
				if (!add)
				{
					module.NetNode.SetGroupPrimary(slot, false);
				}
			}
		}
	}
}
