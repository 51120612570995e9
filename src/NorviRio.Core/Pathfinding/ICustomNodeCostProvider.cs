namespace NorviRio.Core.Pathfinding
{
	/// <summary>
	/// Adds its own cost to each node the pathfinder considers (a bot avoiding danger, say).
	/// </summary>
	public interface ICustomNodeCostProvider
	{
		/// <summary>
		/// The result is added to the path cost of each step into node, never to fuel.
		/// </summary>
		float CalculateNodeCost(GraphNode node);
	}
}
