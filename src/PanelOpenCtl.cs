using System.Windows.Forms;

namespace SystemViewLib
{
	/// <summary>
	/// A control that marks an open panel in the devices panel; RemoveAllBars clears any.
	/// </summary>
	public class PanelOpenCtl : Control
	{
	}
}
