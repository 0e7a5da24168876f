/*
 * Carries a request to open one node's or module's panel, whether to show it and a sync type, all
 * fixed at construction.
 */
using System;
using ControlPanelLib;
using ObcomLib;

namespace SystemViewLib
{
	public class LaunchPanelEventArgs : EventArgs
	{
		public LaunchPanelEventArgs(NetNodeModule netNodeModule, bool showIt, SyncTypes syncType)
		{
			NetNodeModule = netNodeModule;
			ShowIt = showIt;
			SyncType = syncType;
		}

		public NetNodeModule NetNodeModule { get; private set; }

		public bool ShowIt { get; private set; }

		public SyncTypes SyncType { get; private set; }
	}
}
