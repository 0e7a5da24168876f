/*
 * Three alarm severity levels, the type of a node's worst alarm state.
 */
namespace ObcomLib
{
	public class cAlarmState
	{
		public enum State
		{
			Normal,

			Warning,

			Alarm
		}
	}
}
