namespace ObcomLib
{
	public static class cObcom
	{
		/// <summary>
		/// A device handle holds the device's address in its low 16 bits.
		/// </summary>
		public static ushort GetDeviceAddress(uint handle)
		{
			return (ushort)(handle & 0xFFFF);
		}
	}
}
