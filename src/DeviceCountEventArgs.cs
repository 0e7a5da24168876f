/*
 * Event data that holds one count, fixed when the arguments are built.
 */
using System;

namespace SystemViewLib
{
	public class DeviceCountEventArgs : EventArgs
	{
		public DeviceCountEventArgs(int count)
		{
			Count = count;
		}

		public int Count { get; private set; }
	}
}
