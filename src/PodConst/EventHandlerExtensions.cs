/*
 * Raises an event handler only when it has subscribers, so callers need no null check.
 */
using System;

namespace PodConst
{
	public static class EventHandlerExtensions
	{
		public static void Raise(this EventHandler handler, object sender, EventArgs e)
		{
			if (handler != null)
			{
				handler(sender, e);
			}
		}
	}
}
