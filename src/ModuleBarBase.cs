using ObcomLib;
using StackLib;

namespace SystemViewLib
{
	public abstract class ModuleBarBase : ItemBar
	{
		protected ModuleBarBase(NetNodeModule netNodeModule)
			: base(netNodeModule)
		{
			Text = NodeText();
		}

		/// <summary>
		/// Null until the node reports it: a message whose first data byte is non-zero says the
		/// module's outputs are routed.
		/// </summary>
		public bool? HasOutputsRouted { get; private set; }

		protected abstract void OnHasOutputsRoutedChanged();

		protected override void OnMsg(sMsg msg)
		{
			Text = NodeText();
			if (msg.Data == null || msg.Data.Length == 0)
			{
				return;
			}

			bool routed = msg.Data[0] != 0;
			if (HasOutputsRouted != routed)
			{
				HasOutputsRouted = routed;
				OnHasOutputsRoutedChanged();
			}
		}
	}
}
