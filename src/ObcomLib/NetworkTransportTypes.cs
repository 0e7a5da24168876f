/*
 * The transport kinds a virtual network can use.
 */
namespace ObcomLib
{
	public enum NetworkTransportTypes
	{
		Ethernet,

		OneWire,

		IpDevice
	}
}
