namespace SystemViewLib
{
	/// <summary>
	/// Counts, in module view, the devices of a network that have no modules to show.
	/// </summary>
	public class UnsupportedDevicesBar : ItemBar
	{
		public UnsupportedDevicesBar()
			: base(null)
		{
		}

		public int UnsupportedDevicesCount
		{
			set
			{
				Text = string.Format(Strings.UnsupportedDevicesX0, value);
			}
		}
	}
}
