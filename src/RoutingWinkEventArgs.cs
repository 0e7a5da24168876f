/*
 * Event data carrying the handle of one device for a routing wink.
 */
using System;

namespace SystemViewLib
{
	public class RoutingWinkEventArgs : EventArgs
	{
		public RoutingWinkEventArgs(uint deviceHandle)
		{
			DeviceHandle = deviceHandle;
		}

		public uint DeviceHandle { get; private set; }
	}
}
