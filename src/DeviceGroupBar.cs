using ObcomLib;

namespace SystemViewLib
{
	/// <summary>
	/// A group member's bar, under its GroupRootBar in the groups panel.
	/// </summary>
	public class DeviceGroupBar : DeviceBarBase
	{
		public DeviceGroupBar(NetNodeModule netNodeModule)
			: base(netNodeModule)
		{
		}
	}
}
