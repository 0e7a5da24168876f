using System.Collections.Generic;
using System.Drawing;

namespace ObcomLib
{
	/// <summary>
	/// A device on a network, as the host knows it. The node also stores its memberships of the
	/// 16 group slots, so that a view rebuilt later finds its groups again.
	/// </summary>
	public class cNetNode
	{
		public const int GroupSlots = 16;

		private readonly bool[][] _groupModuleMemberships = new bool[GroupSlots][];

		private readonly uint[] _groupParamCategories = new uint[GroupSlots];

		private readonly bool[] _groupPrimary = new bool[GroupSlots];

		private readonly HashSet<uint?> _launchedPanels = new HashSet<uint?>();

		public cNetNode()
		{
			DeviceInfo = new cDeviceInfo();
			ModuleNames = new List<string>();
			NetNodeViewStrat = new NetNodeViewStrat();
		}

		#region Static Properties

		public static DevicesViewChangeState DevicesViewChangeState { get; set; }

		public static DevicesViewType DevicesViewType { get; set; }

		/// <summary>
		/// The view asked for while a change is pending, else the current view.
		/// </summary>
		public static DevicesViewType ViewModeNowOrRequested()
		{
			switch (DevicesViewChangeState)
			{
				case DevicesViewChangeState.DeviceView:
					return DevicesViewType.DeviceView;
				case DevicesViewChangeState.ModuleView:
					return DevicesViewType.ModuleView;
				default:
					return DevicesViewType;
			}
		}

		#endregion

		#region Properties

		public bool AlarmLevelDisableSupported { get; set; }

		public bool AlarmsLevelDisable { get; set; }

		public bool Connected { get; set; }

		public uint DeviceHandle { get; set; }

		public string DeviceHandleAsString
		{
			get
			{
				return DeviceHandle.ToString("X8");
			}
		}

		public cDeviceInfo DeviceInfo { get; private set; }

		public string DeviceName { get; set; }

		public bool GotDeviceProperties { get; set; }

		public bool IsNgin { get; set; }

		public uint Model { get; set; }

		public string ModelName { get; set; }

		/// <summary>
		/// The names of the inputs (modules), by module index.
		/// </summary>
		public List<string> ModuleNames { get; private set; }

		public NetNodeViewStrat NetNodeViewStrat { get; private set; }

		public bool NeedsTreeUpdate { get; set; }

		public bool OfflineDevice { get; set; }

		public string RackLocation { get; set; }

		public Point RequiredPanelLocation { get; set; }

		public int UiDataVersion { get; set; }

		public cAlarmState.State WorstAlarmState { get; set; }

		#endregion

		/// <summary>
		/// The name of an input, or an empty string where none is known.
		/// </summary>
		public string GetModuleName(uint moduleIndex)
		{
			return moduleIndex < ModuleNames.Count ? ModuleNames[(int)moduleIndex] : string.Empty;
		}

		#region Group Memberships

		/// <summary>
		/// The input memberships of a group slot, one per input.
		/// </summary>
		public bool[] GetGroupModuleMemberships(int slot)
		{
			var memberships = new bool[DeviceInfo.NumIns];
			bool[] stored = _groupModuleMemberships[slot];
			if (stored != null)
			{
				for (var i = 0; i < memberships.Length && i < stored.Length; i++)
				{
					memberships[i] = stored[i];
				}
			}
			return memberships;
		}

		/// <summary>
		/// The parameter categories the node shares in a group slot; non-zero means a member.
		/// </summary>
		public uint GetGroupParamCategories(int slot)
		{
			return _groupParamCategories[slot];
		}

		public bool GetGroupPrimary(int slot)
		{
			return _groupPrimary[slot];
		}

		public void SetGroupModuleMembership(int slot, uint moduleIndex, bool member)
		{
			bool[] memberships = GetGroupModuleMemberships(slot);
			memberships[moduleIndex] = member;
			_groupModuleMemberships[slot] = memberships;
		}

		public void SetGroupParamCategories(int slot, uint categories)
		{
			_groupParamCategories[slot] = categories;
		}

		public void SetGroupPrimary(int slot, bool primary)
		{
			_groupPrimary[slot] = primary;
		}

		#endregion

		#region Panels

		public bool IsPanelLaunched(uint? moduleIndex)
		{
			return _launchedPanels.Contains(moduleIndex);
		}

		public void SetPanelLaunched(bool launched, uint? moduleIndex)
		{
			if (launched)
			{
				_launchedPanels.Add(moduleIndex);
			}
			else
			{
				_launchedPanels.Remove(moduleIndex);
			}
		}

		#endregion
	}
}
