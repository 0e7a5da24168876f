/*
 * A virtual network's settings: assigned network, transport, name, creation type, offline flag and
 * port name.
 */
namespace ObcomLib
{
	public class cVirtualNet
	{
		public cNetwork AssignedNetwork { get; set; }

		public NetworkTransportTypes NetTransportType { get; set; }

		public string Networkname { get; set; }

		public NetworkCreationType NetworkType { get; set; }

		public bool OfflineNetwork { get; set; }

		public string Portname { get; set; }
	}
}
