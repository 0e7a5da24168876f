/*
 * Wink request data; SelectedOnly is the only wink kind defined.
 */
using System;

namespace SystemViewLib
{
	public enum WinkEventType
	{
		SelectedOnly
	}

	public class WinkEventArgs : EventArgs
	{
		public WinkEventArgs(WinkEventType winkEventType)
		{
			WinkEventType = winkEventType;
		}

		public WinkEventType WinkEventType { get; private set; }
	}
}
