/// <summary>
/// Funnel step keys that carry a map node's number.
/// </summary>
public static class FunnelKeys
{
	public static string NodeSummaryPopup(int node)
	{
		return "nuf_node_" + node + "_summary_popup";
	}

	public static string NodeSelectCrew(int node)
	{
		return "nuf_node_" + node + "_select_crew";
	}
}
