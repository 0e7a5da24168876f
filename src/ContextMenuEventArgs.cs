/*
 * Event data that holds one bar, fixed when the arguments are built.
 */
using System;

namespace SystemViewLib
{
	public class ContextMenuEventArgs : EventArgs
	{
		public ContextMenuEventArgs(SystemViewBarBase bar)
		{
			Bar = bar;
		}

		public SystemViewBarBase Bar { get; private set; }
	}
}
