/*
 * Delegate and event data that hand one sMsg to a handler that routes it.
 */
using System;

namespace StackLib
{
	public delegate void RouteMessageEventHandler(object sender, RouteMessageEventArgs e);

	public class RouteMessageEventArgs : EventArgs
	{
		public RouteMessageEventArgs(sMsg msg)
		{
			Msg = msg;
		}

		public sMsg Msg { get; private set; }
	}
}
