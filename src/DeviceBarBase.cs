using ObcomLib;
using StackLib;

namespace SystemViewLib
{
	public abstract class DeviceBarBase : ItemBar
	{
		protected DeviceBarBase(NetNodeModule netNodeModule)
			: base(netNodeModule)
		{
			UpdateStripText();
		}

		/// <summary>
		/// Rebuilds the bar's text from its node and repaints.
		/// </summary>
		public void UpdateStripText()
		{
			Text = NodeText();
			Invalidate();
		}

		protected override void OnMsg(sMsg msg)
		{
			UpdateStripText();
		}
	}
}
