using ObcomLib;

namespace SystemViewLib.SystemViewStrat
{
	/// <summary>
	/// Module view: one bar per module of a node.
	/// </summary>
	public class SystemModuleViewStrat : SystemDeviceViewStrat
	{
		private SystemModuleViewStrat()
		{
		}

		public new static SystemModuleViewStrat Factory()
		{
			return new SystemModuleViewStrat();
		}

		public override DevicesViewType GetViewType()
		{
			return DevicesViewType.ModuleView;
		}

		protected override bool Matches(SystemViewBarBase bar, NetNodeModule netNodeModule)
		{
			return bar.NetNodeModule.Equals(netNodeModule);
		}
	}
}
