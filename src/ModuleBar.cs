/*
 * A module's bar that raises SortRequiredEvent each time its reported outputs-routed state
 * changes, so a listener can sort the bars again.
 */
using System;
using ObcomLib;

namespace SystemViewLib
{
	/// <summary>
	/// The bar of one input (module) of an NGIN device.
	/// </summary>
	public class ModuleBar : ModuleBarBase
	{
		public ModuleBar(NetNodeModule netNodeModule)
			: base(netNodeModule)
		{
		}

		public event EventHandler SortRequiredEvent;

		public string DeviceName
		{
			get
			{
				return NetNodeModule.NetNode.DeviceName;
			}
		}

		public string ModuleName
		{
			get
			{
				// GetValueOrDefault falls back to index 0 when no module index is set, and
				// GetModuleName returns an empty string past the end of its list.
				return NetNodeModule.NetNode.GetModuleName(NetNodeModule.ModuleIndex.GetValueOrDefault());
			}
		}

		protected override void OnHasOutputsRoutedChanged()
		{
			if (SortRequiredEvent != null)
			{
				SortRequiredEvent(this, EventArgs.Empty);
			}
		}
	}
}
