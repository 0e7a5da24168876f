using System.Collections.Generic;
using ControlPanelLib;
using ObcomLib;

namespace SystemViewLib.SystemViewStrat
{
	/// <summary>
	/// What differs between device view and module view: which bar shows a node or module.
	/// </summary>
	public interface ISystemViewStrat
	{
		List<SystemViewBarBase> SystemViewBars { get; }

		SystemViewBarBase FindBar(NetNodeModule netNodeModule);

		ctlControlPanelBase GetPanelForBar(SystemViewBarBase bar, NetNodeModule netNodeModule);

		DevicesViewType GetViewType();

		void RemoveBar(SystemViewBarBase bar);

		void RemoveBars(SystemView systemView, NetNodeModule netNodeModule);
	}
}
