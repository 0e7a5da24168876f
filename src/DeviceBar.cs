/*
 * A bar for one device. Its name, rack location and right-hand text, the model name, are read from
 * the node on each access, so they are never stored on the bar.
 */
using ObcomLib;

namespace SystemViewLib
{
	/// <summary>
	/// A device's bar under its network bar.
	/// </summary>
	public class DeviceBar : DeviceBarBase
	{
		public DeviceBar(NetNodeModule netNodeModule)
			: base(netNodeModule)
		{
		}

		public string DeviceName
		{
			get
			{
				return NetNodeModule.NetNode.DeviceName;
			}
		}

		public string RackLocation
		{
			get
			{
				return NetNodeModule.NetNode.RackLocation;
			}
		}

		protected override string RightText
		{
			get
			{
				return NetNodeModule.NetNode.ModelName;
			}
		}
	}
}
