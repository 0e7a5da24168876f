namespace ObcomLib
{
	public class cDeviceInfo
	{
		/// <summary>
		/// The number of inputs (modules) the device has.
		/// </summary>
		public uint NumIns { get; set; }
	}
}
