/*
 * DeviceGroup comes first, so it is the default value. Module view creates NGINGroup groups.
 */
namespace Grouping
{
	public enum GroupTypes
	{
		DeviceGroup,

		NGINGroup
	}
}
