/*
 * A network holding its list of nodes, which starts empty at construction.
 */
using System.Collections.Generic;

namespace ObcomLib
{
	public class cNetwork
	{
		public cNetwork()
		{
			NetNodes = new List<cNetNode>();
		}

		public List<cNetNode> NetNodes { get; private set; }
	}
}
