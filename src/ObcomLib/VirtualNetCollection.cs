/*
 * A list of virtual networks; Factory simply returns a new empty one.
 */
using System.Collections.Generic;

namespace ObcomLib
{
	public class VirtualNetCollection : List<cVirtualNet>
	{
		public static VirtualNetCollection Factory()
		{
			return new VirtualNetCollection();
		}
	}
}
