using System;
using System.Collections.Generic;

namespace NorviRio.Core.Pathfinding
{
    public struct PathWaypoint
    {
        public bool IsGround;
        public Vector2D Position;

        public PathWaypoint(GraphNode node)
        {
            IsGround = node.IsGrounded;
            Position = node.Position;
        }
    }

    /// <summary>
    /// Performs appropriate calculations to generate a path between two points in the game. Uses a precomputed navigation graph, and
    /// optionally dynamic cost-calculators, in order to come up with a path for a warthog to navigate.
    /// </summary>
    public sealed class Pathfinder
    {
        /// <summary>
        /// Fuel per unit of height climbed, with fuel kept in 0..1: a rise of 100 costs 0.01 * 100
        /// = 1, a full tank.
        /// </summary>
        public const float FUEL_COST = 0.01f;
        /// <summary>
        /// Fuel regained per unit walked on ground: walking 10 units gives back 10 * 0.1 = 1.
        /// </summary>
        const float FUEL_REGEN = 0.1f;
        const float FUEL_COST_FACTOR = 1.0f;

        /// <summary>
        /// The node graph used for pathfinding
        /// </summary>
        NavGraph _navGraph;

        /// <summary>
        /// The node-graph traversal queue, which is initialized with all possible entry points to the graph, and will eventually get 
        /// initialized with neighbor nodes while traversing the graph using A*
        /// </summary>
        OpenList _openList;

        /// <summary>
        /// The set of nodes that will no longer be explored further.
        /// </summary>
        HashSet<GraphNode> _closedList;

        /// <summary>
        /// A list of generated nodes that we move through in order to perform the pathfinding operation. Referenced by each node in the
        /// queue by its index, which is ensured to be unique.
        /// </summary>
        List<PathNode> _tempNodeRefs;

        List<GraphNode> _highGroundNodes;
        List<ICustomNodeCostProvider> _customNodeCostProviders;

        public List<GraphNode> HighGroundNodes { get { return _highGroundNodes; } }

        /// <summary>
        /// With no graph, FindPath always returns false and HighGroundNodes stays null.
        /// </summary>
        public Pathfinder(NavGraph graph)
        {
            _customNodeCostProviders = new List<ICustomNodeCostProvider>();

            if (graph == null || graph.Graph == null)
            {
                _navGraph = null;
                _openList = null;
                _closedList = null;
                _tempNodeRefs = null;

                return;
            }

            int upperBound = graph.Graph.Count * 4; //At any given time, the queue won't contain more elements than the number of nodes in the graph
            // Push grows by doubling, so a zero-length array could never grow; an empty graph
            // still gets one slot.
            if (upperBound == 0) upperBound = 1;

            _navGraph = graph;
            _openList = new OpenList(upperBound);
            _closedList = new HashSet<GraphNode>();
            _tempNodeRefs = new List<PathNode>();

            AddHighGroundNodes();
        }

        /// <summary>
        /// Providers stay for the life of this instance and are asked about every neighbor in every
        /// search.
        /// </summary>
        public void RegisterNodeCostProvider(ICustomNodeCostProvider source)
        {
            _customNodeCostProviders.Add(source);
        }

        /// <summary>
        /// True only when the last node of path is the graph node closest to targetPos; earlier
        /// nodes are not checked.
        /// </summary>
        public bool PathValid(Vector2D targetPos, List<GraphNode> path)
        {
            if (path.Count == 0) return false;
            // See if the target is as close to the end of the current path as possible
            GraphNode closestNodeToEnd = _navGraph.GetClosestNode(targetPos);
            if (closestNodeToEnd == path[path.Count - 1])
                return true;
            return false;
        }

        /// <summary>
        /// Performs the pathfinding operation, outputting an ordered set of vertices to the navigation node graph. Uses a weighted A star algorithm to determine
        /// the set of edges that constitute the path, and returns all points along the path.
        /// </summary>
        /// <param name="startPosition">Start position.</param>
        /// <param name="endPosition">End position.</param>
        /// <param name="currentFuel">Current fuel for the object.</param>
        /// <param name="outPath">Out path.</param>
        public bool FindPath(Vector2D startPosition, Vector2D endPosition, float currentFuel, List<PathWaypoint> outPath)
        {
            if (_navGraph == null)
            {
                return false;
            }

            // Cleared only after the graph check, so with no graph outPath keeps its previous
            // contents.
            outPath.Clear();

            GraphNode startNode = _navGraph.GetClosestNode(startPosition);
            GraphNode targetNode = _navGraph.GetClosestNode(endPosition);

            if (startNode == null)
            {
                return false;
            }

            if (targetNode == null)
            {
                return false;
            }

            // PathNode IDs are indexes into _tempNodeRefs, so the list must be emptied first; the
            // start node always gets ID 0.
            _tempNodeRefs.Clear();

            PathNode startPathNode = new PathNode(startNode, targetNode, _tempNodeRefs.Count);
            startPathNode.FuelRemaining = currentFuel;
            _tempNodeRefs.Add(startPathNode); //Add the start reference

            _openList.Clear();
            _openList.Push(startPathNode); //Push the start node that we've referenced onto the stack

            _closedList.Clear();

            // A default node has a null SrcNode, so the loop condition holds on the first pass,
            // since targetNode is not null here.
            PathNode activeNode = new PathNode();
            int iterations = 0;

            while (activeNode.SrcNode != targetNode && iterations++ < 1000 && _openList.Count > 0) //There is no path, or we couldn't find it in 1000 iterations (resource constraints)
            {
                // The same graph node can be queued twice, because Contains does not look at the
                // pending slot, so stale copies are dropped below.
                activeNode = _openList.Pop();

                //Whether the next one in the list is already explored
                if (_closedList.Contains(activeNode.SrcNode))
                    continue;

                _closedList.Add(activeNode.SrcNode); //Push it onto an explored list

                for (int i = 0; i < activeNode.SrcNode.Neighbors.Count; i++)
                {
                    GraphNode diff = activeNode.SrcNode.Neighbors[i];

                    float traversalCost = (diff.Position - activeNode.SrcNode.Position).Magnitude;
                    float fuelCost = 0;

                    //We roll back fuel on downward movements, which doesn't make sense because warthogs don't automatically recharge, but is an interesting
                    //aspect of the game and minus a few seconds of fuel never really hurt much in the end

                    bool isClimbing = false;

                    // Only a higher, non-grounded node counts as climbing; a higher grounded node
                    // costs no fuel.
                    if (!diff.IsGrounded && diff.Position.Y > activeNode.SrcNode.Position.Y) //If we're gaining height, our movement should be relative to fuel
                    {
                        float deltaY = diff.Position.Y - activeNode.SrcNode.Position.Y;

                        isClimbing = true;
                        // For example, deltaY 30 costs 0.3 fuel, and 0.6 when taking off from a
                        // grounded node.
                        fuelCost = deltaY * FUEL_COST;

                        //Encourage the warthog to jump off of higher ground back to the grass arena
                        if (activeNode.SrcNode.IsGrounded && !diff.IsGrounded) 
                            fuelCost *= 2.0f;
                    }

                    // Path cost is fixed here, before the regeneration below, so regaining fuel
                    // never makes a step cheaper for A*.
                    float nodeCost = traversalCost + fuelCost * FUEL_COST_FACTOR;

                    for(int cost = 0; cost < _customNodeCostProviders.Count; cost ++)
                    {
                        nodeCost += _customNodeCostProviders[cost].CalculateNodeCost(diff);
                    }

                    // A negative cost adds fuel: 4 units from a grounded node gives back 0.4,
                    // capped at 1 by the clamp.
                    if (!isClimbing && activeNode.SrcNode.IsGrounded)
                        fuelCost = -traversalCost * FUEL_REGEN;  //Regenerate fuel when walking on the ground, and not rising
                    
                    
                    PathNode newPathNode = new PathNode(diff, activeNode, _tempNodeRefs.Count, nodeCost, targetNode);
                    // Added before the pruning checks so every ID still matches its index; pruned
                    // entries are simply never referenced.
                    _tempNodeRefs.Add(newPathNode);//Temporarily just add every node ref to an arraylist so they can reference each other...

                    // A step that costs more fuel than is left clamps to 0 and is pruned on the
                    // next line.
                    newPathNode.FuelRemaining = 
                            MathUtils.Clamp01(activeNode.FuelRemaining - fuelCost);
                    
                    if (newPathNode.FuelRemaining <= 0) continue;
                    // Open and closed membership go by graph node only, so reaching a node again
                    // with more fuel is not explored.
                    if (_closedList.Contains(newPathNode.SrcNode)) continue;

                    // Only CostSoFar is compared, because HCost is the same for the same graph
                    // node.
                    if (_openList.Contains(newPathNode, out float currentCost))
                    {
                        if (newPathNode.CostSoFar < currentCost)
                        {
                            // The cheaper entry replaces the queued one with its own ID and
                            // parent, so the walk-back follows the new route.
                            _openList.BubbleUp(newPathNode);
                        }
                    }
                    else //The node can be added to the open list
                    {
                        _openList.Push(newPathNode);
                    }
                }
            }

            //Walk back from the last explored node to build the path
            int pathIndex = activeNode.ID;

            // If the search stopped early, activeNode is the last popped node, so outPath gets a
            // partial route and false is returned.
            while (pathIndex != -1)
            {
                PathNode nodeInPath = _tempNodeRefs[pathIndex];
                outPath.Insert(0, new PathWaypoint(nodeInPath.SrcNode)); //Essentially makes the list that we convert to a stack have the start node at the bottom of the stack instead of having the destination node at the bottom

                if (pathIndex == startPathNode.ID) break; //We got to the front of the list

                pathIndex = nodeInPath.ParentID; //The next node in the path is this nodes' parent
            }

            // endPosition is added as given, so the last waypoint may lie off the graph; it takes
            // the grounded flag of the last graph node.
            outPath.Add(new PathWaypoint()
            {
                IsGround = outPath[outPath.Count - 1].IsGround,
                Position = endPosition
            });

            // True only if the target node was popped.
            return activeNode.SrcNode == targetNode;
        }

        private void AddHighGroundNodes()
        {
            _highGroundNodes = new List<GraphNode>();

            // Maxima start at 0, so they never go below 0.
            float maxX = 0;
            float maxY = 0;

            for (int i = 0; i < _navGraph.Graph.Count; i++)
            {
                GraphNode node = _navGraph.Graph[i];

                if (!node.IsGrounded) continue;

                if (node.Position.X > maxX)
                    maxX = node.Position.X;
                if (node.Position.Y > maxY)
                    maxY = node.Position.Y;
            }

            for (int i = 0; i < _navGraph.Graph.Count; i++)
            {
                GraphNode node = _navGraph.Graph[i];

                // Bounds are strict: with maxX 800 and maxY 600, X must be in (200, 600) and Y
                // above 300.
                if (node.IsGrounded && node.Position.X > maxX * 0.25f &&
                    node.Position.X < maxX * 0.75f && node.Position.Y > maxY * 0.5f)
                {
                    _highGroundNodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Provides a queue for the pathfinding algorithm. Implemented as a heap in order to ensure that it can be performed
        /// as quickly as possible.
        /// </summary>
        private class OpenList
        {
            PathNode[] _items;

            int _count;

            /// <summary>
            /// Holds one item that is never costlier than anything in the heap, so a push followed
            /// by a pop of the cheapest skips the heap.
            /// </summary>
            PathNode? _pending;

            public OpenList(int capacity)
            {
                _items = new PathNode[capacity];
                Clear();
            }

            /// <summary>
            /// Includes the pending item.
            /// </summary>
            public int Count => _count + (_pending.HasValue ? 1 : 0);

            public void EnsureCapacity(int capacity)
            {
                if (_items.Length < capacity)
                {
                    var items = new PathNode[capacity];
                    Array.Copy(_items, items, _items.Length);
                    _items = items;
                }
            }

            public void Clear()
            {
                _count = 0;
                _pending = null;
            }

            /// <summary>
            /// Linear scan of the heap only; the pending item is never found.
            /// </summary>
            public bool Contains(PathNode item, out float cost)
            {
                cost = 0;

                for (int i = 0; i < _count; i++)
                {
                    if (_items[i].Equals(item))
                    {
                        cost = _items[i].CostSoFar;
                        return true;
                    }
                }

                return false;
            }

            public void Push(PathNode item)
            {
                // Capacity is checked even when the item ends up in the pending slot.
                if (_count == _items.Length)
                {
                    EnsureCapacity(_items.Length * 2);
                }

                if (!_pending.HasValue)
                {
                    // The item goes to the pending slot only if the heap is empty or it beats the
                    // root, which keeps pending the cheapest.
                    if (_count == 0 || item.CompareCost(_items[0]) < 0)
                    {
                        _pending = item;
                        return;
                    }
                }
                else if (item.CompareCost(_pending.Value) < 0)
                {
                    // The displaced pending item is no cheaper than the new one and falls into the
                    // heap.
                    var tmp = _pending.Value;
                    _pending = item;
                    item = tmp;
                }

                _items[_count] = item;
                BubbleUp(_count, ref item);
                _count++;
            }

            public PathNode Pop()
            {
                // Pending comes out first because it never costs more than the root.
                if (_pending.HasValue)
                {
                    var item = _pending.Value;
                    _pending = null;
                    return item;
                }

                if (_count == 0)
                {
                    throw new InvalidOperationException("Cannot pop path node off of empty open list");
                }

                var item2 = _items[0];
                _count--;
                // With one item left this copies the root onto itself, and BubbleDown stops at
                // once.
                _items[0] = _items[_count];
                BubbleDown();
                return item2;
            }

            /// <summary>
            /// Only moves upward, so the new cost must not exceed the replaced entry's; throws if
            /// the item is not in the heap, including when it is pending.
            /// </summary>
            public void BubbleUp(PathNode item)
            {
                bool found = false;
                int index = -1;

                for (int i = 0; i < _count; i++)
                {
                    if (_items[i].Equals(item))
                    {
                        found = true;
                        index = i;
                        break;
                    }
                }

                if (!found) throw new InvalidOperationException();

                _items[index] = item;
                BubbleUp(index, ref item);
            }

            private void BubbleUp(int index, ref PathNode item)
            {
                // For example, index 5 and index 6 both have parent 2; at the root, -1 >> 1 stays
                // -1, which ends the loop.
                var parent = (index - 1) >> 1;
                while (parent > -1 && item.CompareCost(_items[parent]) < 0)
                {
                    _items[index] = _items[parent];
                    index = parent;
                    parent = (index - 1) >> 1;
                }

                _items[index] = item;
            }

            private void BubbleDown()
            {
                int child;
                var index = 0;
                var item = _items[index];
                while (true)
                {
                    child = (index << 1) + 1;
                    if (child >= _count)
                    {
                        break;
                    }

                    var second = (index << 1) + 2;
                    // Children of i are 2i+1 and 2i+2; on a tie the right child is picked.
                    child = second >= _count ? child : _items[child].CompareCost(_items[second]) < 0 ? child : second;

                    // Stops only when strictly cheaper, so equal costs keep sinking.
                    if (item.CompareCost(_items[child]) < 0)
                    {
                        break;
                    }

                    _items[index] = _items[child];
                    index = child;
                }

                _items[index] = item;
            }
        }

        /// <summary>
        /// A value type, so parent links are stored as IDs into _tempNodeRefs rather than as
        /// references.
        /// </summary>
        private struct PathNode : IEquatable<PathNode>
        {
            public GraphNode SrcNode;
            public int ParentID; //Reference to the parent node in the reference list
            public float CostSoFar; //Contains the cost coefficient so far for the node. Remember that this cost coefficient also presumes the cost of the entire path up to this point...
            public float HCost; //Hypothetical cost of reaching the target with the given values. Remember that this is what causes A* star to move towards paths that end up at the target and not just random paths
            public float FuelRemaining;
            public int ID;

            /// <summary>
            /// FuelRemaining of 1 is a default; FindPath overwrites it with the current fuel.
            /// </summary>
            public PathNode(GraphNode src, GraphNode goal, int id)
            {
                ID = id;
                SrcNode = src;
                ParentID = -1;
                CostSoFar = 0;
                HCost = (goal.Position - src.Position).Magnitude;
                FuelRemaining = 1f;
            }

            public PathNode(GraphNode src, PathNode parent, int id, float traversalCost, GraphNode goal)
            {
                ID = id;
                SrcNode = src;
                ParentID = parent.ID;
                CostSoFar = parent.CostSoFar + traversalCost;
                HCost = (goal.Position - src.Position).Magnitude;
                FuelRemaining = parent.FuelRemaining;
            }

            public int NeighborCount { get { return SrcNode.Neighbors.Count; } }

            /// <summary>
            /// A negative result means this node ranks first by CostSoFar + HCost.
            /// </summary>
            public float CompareCost(PathNode other)
            {
                return (CostSoFar + HCost) - (other.CostSoFar + other.HCost);
            }

            /// <summary>
            /// Identity is the graph node only; ID, costs and fuel are ignored.
            /// </summary>
            public bool Equals(PathNode other)
            {
                return SrcNode == other.SrcNode;
            }
        }

        private class PathNodeEqualityComparer : IEqualityComparer<PathNode>
        {
            public bool Equals(PathNode x, PathNode y)
            {
                return x.Equals(y);
            }

            public int GetHashCode(PathNode obj)
            {
                return obj.ID;
            }
        }
    }
}
