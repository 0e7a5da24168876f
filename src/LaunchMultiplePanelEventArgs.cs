/*
 * Carries a request to open the panels of several nodes or modules at once, with whether to show
 * them and a sync type, all fixed by the constructor.
 */
using System;
using System.Collections.Generic;
using ControlPanelLib;
using ObcomLib;

namespace SystemViewLib
{
	public class LaunchMultiplePanelEventArgs : EventArgs
	{
		public LaunchMultiplePanelEventArgs(List<NetNodeModule> netNodeModules, bool showIt, SyncTypes syncType)
		{
			NetNodeModules = netNodeModules;
			ShowIt = showIt;
			SyncType = syncType;
		}

		public List<NetNodeModule> NetNodeModules { get; private set; }

		public bool ShowIt { get; private set; }

		public SyncTypes SyncType { get; private set; }
	}
}
