/*
 * The orders in which the devices tree can be sorted.
 */
namespace PodConst
{
	public enum TreeSortTypes
	{
		AlphaNum,

		FimwareModel,

		BarName,

		Id,

		PresetName
	}
}
