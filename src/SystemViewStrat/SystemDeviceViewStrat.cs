/*
 * Device view strategy: keeps the list of shown bars and treats a bar as matching when it refers
 * to the same node, whatever the module index. The module view overrides Matches and GetViewType;
 * the protected constructor leaves Factory as the way to get an instance from outside the class
 * tree.
 */
using System.Collections.Generic;
using System.Linq;
using ControlPanelLib;
using ObcomLib;

namespace SystemViewLib.SystemViewStrat
{
	/// <summary>
	/// Device view: one bar per node.
	/// </summary>
	public class SystemDeviceViewStrat : ISystemViewStrat
	{
		protected SystemDeviceViewStrat()
		{
			SystemViewBars = new List<SystemViewBarBase>();
		}

		public List<SystemViewBarBase> SystemViewBars { get; private set; }

		public static SystemDeviceViewStrat Factory()
		{
			return new SystemDeviceViewStrat();
		}

		public SystemViewBarBase FindBar(NetNodeModule netNodeModule)
		{
			return SystemViewBars.FirstOrDefault(bar => Matches(bar, netNodeModule));
		}

		/// <summary>
		/// Without a bar, the module decides which of its node's panels it is.
		/// </summary>
		public ctlControlPanelBase GetPanelForBar(SystemViewBarBase bar, NetNodeModule netNodeModule)
		{
			NetNodeModule module = bar != null ? bar.NetNodeModule : netNodeModule;
			// The chosen module must have a node; its panel is looked up by module index, or by -1
			// for a device panel.
			return module.NetNode.NetNodeViewStrat.GetPanel(module) as ctlControlPanelBase;
		}

		public virtual DevicesViewType GetViewType()
		{
			return DevicesViewType.DeviceView;
		}

		public void RemoveBar(SystemViewBarBase bar)
		{
			SystemViewBars.Remove(bar);
		}

		public void RemoveBars(SystemView systemView, NetNodeModule netNodeModule)
		{
			// Matches are copied with ToList before the loop, so the list may change inside
			// RemoveOfflineBar without breaking the enumeration.
			foreach (SystemViewBarBase bar in SystemViewBars.Where(bar => Matches(bar, netNodeModule)).ToList())
			{
				systemView.RemoveOfflineBar(bar);
			}
		}

		protected virtual bool Matches(SystemViewBarBase bar, NetNodeModule netNodeModule)
		{
			return bar.NetNodeModule.NetNode == netNodeModule.NetNode;
		}
	}
}
