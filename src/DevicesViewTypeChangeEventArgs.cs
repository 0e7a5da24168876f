/*
 * Event data that holds one view type, fixed at construction. In the example, the handler that
 * receives it always returns true.
 */
using System;
using ObcomLib;

namespace SystemViewLib
{
	public class DevicesViewTypeChangeEventArgs : EventArgs
	{
		public DevicesViewTypeChangeEventArgs(DevicesViewType devicesViewType)
		{
			DevicesViewType = devicesViewType;
		}

		public DevicesViewType DevicesViewType { get; private set; }
	}
}
