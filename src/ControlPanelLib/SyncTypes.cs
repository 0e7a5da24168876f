/*
 * An enum with two values. NormalPanel comes first, so default(SyncTypes) is NormalPanel.
 */
namespace ControlPanelLib
{
	public enum SyncTypes
	{
		NormalPanel,

		SyncPanel
	}
}
