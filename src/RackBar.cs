namespace SystemViewLib
{
	/// <summary>
	/// The bar of one rack location, over the device bars found there (rack view).
	/// </summary>
	public class RackBar : SystemViewBarContainer
	{
		public RackBar(string location)
			: base(null, null)
		{
			RackName = location;
			Text = location;
		}

		public string RackName { get; private set; }
	}
}
