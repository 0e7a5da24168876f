/*
 * The two ways the devices panel lists nodes: per device or per module.
 */
namespace ObcomLib
{
	public enum DevicesViewType
	{
		DeviceView,

		ModuleView
	}
}
