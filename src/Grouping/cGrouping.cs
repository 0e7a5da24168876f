using ObcomLib;

namespace Grouping
{
	public static class cGrouping
	{
		/// <summary>
		/// The group slots; slot i holds the group numbered i + 1. The host fills them.
		/// </summary>
		public static readonly cGroup[] Groups = new cGroup[cNetNode.GroupSlots];
	}
}
