using System;
using System.Collections.Generic;
using PodConst;

namespace SystemViewLib
{
	/// <summary>
	/// Orders bars by name: a network bar's name is its NetworkName.
	/// </summary>
	public class BarComparer : IComparer<SystemViewBarBase>
	{
		public TreeSortTypes SortType { get; set; }

		public int Compare(SystemViewBarBase x, SystemViewBarBase y)
		{
			return string.Compare(NameOf(x), NameOf(y), StringComparison.CurrentCultureIgnoreCase);
		}

		private static string NameOf(SystemViewBarBase bar)
		{
			var networkBar = bar as NetworkBar;
			return networkBar != null ? networkBar.NetworkName : bar.Text;
		}
	}
}
