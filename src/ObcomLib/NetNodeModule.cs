namespace ObcomLib
{
	/// <summary>
	/// A node, or one module (input) of it when ModuleIndex is set. Two instances are equal when
	/// they name the same node and module.
	/// </summary>
	public class NetNodeModule
	{
		public NetNodeModule(cNetNode netNode, uint? moduleIndex = null)
		{
			NetNode = netNode;
			ModuleIndex = moduleIndex;
		}

		public uint? ModuleIndex { get; private set; }

		public cNetNode NetNode { get; private set; }

		public override bool Equals(object obj)
		{
			var other = obj as NetNodeModule;
			return other != null && other.NetNode == NetNode && other.ModuleIndex == ModuleIndex;
		}

		public override int GetHashCode()
		{
			return (NetNode == null ? 0 : NetNode.GetHashCode()) ^ ModuleIndex.GetHashCode();
		}
	}
}
