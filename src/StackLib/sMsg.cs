namespace StackLib
{
	/// <summary>
	/// A message between two handles: a bar's handle and a device's handle.
	/// </summary>
	public struct sMsg
	{
		public uint Source;

		public uint Destination;

		public byte[] Data;
	}
}
