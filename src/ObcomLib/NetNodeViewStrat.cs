using System.Collections.Generic;
using System.Windows.Forms;

namespace ObcomLib
{
	/// <summary>
	/// The control panels open for one node, one for each module; a device panel has no module.
	/// </summary>
	public class NetNodeViewStrat
	{
		private readonly Dictionary<long, Form> _panels = new Dictionary<long, Form>();

		public void AddPanel(NetNodeModule module, Form panel)
		{
			_panels[Key(module)] = panel;
		}

		public Form GetPanel(NetNodeModule module)
		{
			Form panel;
			return _panels.TryGetValue(Key(module), out panel) ? panel : null;
		}

		public void RemovePanel(NetNodeModule module)
		{
			Form panel = GetPanel(module);
			if (panel != null)
			{
				_panels.Remove(Key(module));
				panel.Dispose();
			}
		}

		private static long Key(NetNodeModule module)
		{
			return module.ModuleIndex.HasValue ? module.ModuleIndex.Value : -1L;
		}
	}
}
