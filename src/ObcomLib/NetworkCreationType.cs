/*
 * Whether a network was created locally or found by discovery.
 */
namespace ObcomLib
{
	public enum NetworkCreationType
	{
		Local,

		Discovered
	}
}
