using System;
using System.Collections.Generic;

namespace NorviRio.Core.Pathfinding
{
    /// <summary>
    /// Neighbors lists the nodes directly reachable from this one.
    /// </summary>
    public sealed class GraphNode
    {
        public int NodeID;
        public bool IsGrounded;

        public Vector2D Position;
        public List<GraphNode> Neighbors;
    }

    public sealed class NavGraph
    {
        public List<GraphNode> Graph;

        /// <summary>
        /// Gets the nearest node on the graph to a given position. Locates a single node by searching the distance to
        /// all nodes in the graph.
        /// </summary>
        /// <returns>The closest node.</returns>
        /// <param name="position">Position.</param>
        public GraphNode GetClosestNode(Vector2D position)
        {
            // A null Graph throws; an empty Graph returns null.
            if (Graph == null) throw new InvalidOperationException("Graph is null!");
               
            float lastDist = float.PositiveInfinity;
            GraphNode closestNode = null;

            for (int i = 0; i < Graph.Count; i++)
            {
                // Squared distance preserves the ordering without a square root. The strict <
                // keeps the first node found on ties.
                float newDist = (Graph[i].Position - position).SquareMagnitude;
                if (newDist < lastDist)
                {
                    lastDist = newDist;
                    closestNode = Graph[i];
                }
            }

            return closestNode;
        }
    }
}
