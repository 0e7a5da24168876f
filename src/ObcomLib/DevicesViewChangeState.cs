/*
 * A pending switch to device or module view, or none pending.
 */
namespace ObcomLib
{
	public enum DevicesViewChangeState
	{
		None,

		DeviceView,

		ModuleView
	}
}
