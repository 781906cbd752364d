/// <summary>
/// Numbers of the tutorial's map nodes, as NUF counts them.
/// </summary>
public static class NodeId
{
	public const int NODE_3 = 3;
}
