/*
 * Keeps a serialized list of linked waypoints and draws that graph in the Unity scene view.
 * AddNeighbor and RemoveNeighbor keep the list free of duplicates, and a link is one-way unless
 * both waypoints add each other. When a waypoint is destroyed, it removes itself from the lists of
 * the waypoints it links to. Gizmos color each node by its type and, when it is selected, color
 * each link by type and relative height.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace NorviRio.Unity.Editor
{
    /// <summary>
    /// Lets Unity call OnDestroy in edit mode too, so deleting a waypoint in the editor also
    /// unlinks it from its neighbors.
    /// </summary>
    [ExecuteInEditMode]
    public class NavWaypoint : MonoBehaviour
    {
        [SerializeField] private NavWaypointType _type;
        [SerializeField] private List<NavWaypoint> _neighbors = new List<NavWaypoint>();
        public List<NavWaypoint> Neighbors{get{return _neighbors;}}
        public NavWaypointType Type{get{return _type;}}

        public void RemoveNeighbor(NavWaypoint waypoint)
        {
            if(_neighbors.Contains(waypoint))
            {
                _neighbors.Remove(waypoint);
            }
        }
        public void AddNeighbor(NavWaypoint waypoint)
        {
            if(!_neighbors.Contains(waypoint))
            {
                _neighbors.Add(waypoint);
            }
        }
        public void ClearNeighbors()
        {
            _neighbors.Clear();
        }
        private void OnDestroy()
        {
            for(int i =0; i < _neighbors.Count; ++i)
            {
                // An entry can be null once its waypoint has been destroyed, so it is skipped.
                if(_neighbors[i] == null)
                    continue;

                _neighbors[i].RemoveNeighbor(this);
            }
        }
        private void OnDrawGizmos()
        {
            if(_type == NavWaypointType.Flying)
            {
                Gizmos.color = Color.yellow;
            }
            else
            {
                Gizmos.color = Color.green;
            }
            Gizmos.DrawSphere(transform.position, 0.35f);
            
            Gizmos.color = new Color(1.0f, 1.0f, 1.0f, 0.25f);
            Gizmos.DrawSphere(transform.position, 1.0f);
            if(_neighbors != null)
            {
                for(int i = 0; i < _neighbors.Count; ++i)
                {
                    if(_neighbors[i] == null)
                        continue;

                    Gizmos.color = new Color(1.0f, 1.0f, 1.0f, 0.25f);
                    Gizmos.DrawLine(transform.position, _neighbors[i].transform.position);

                    Vector3 dir = _neighbors[i].transform.position - transform.position;
                    Vector3 hitPos = dir;
                    // Puts a small marker 0.5 units short of the neighbor so the link's direction
                    // shows: for a neighbor 3 units away, the marker sits 2.5 units out. A closer
                    // neighbor gets the marker at the midpoint instead.
                    if(dir.magnitude > 0.5f)
                    {
                        float dist = dir.magnitude - 0.5f;
                        hitPos = transform.position + dir.normalized * dist;
                    }
                    else
                    {
                        hitPos = transform.position + dir * 0.5f;
                    }
                    Gizmos.DrawSphere(hitPos, 0.25f);
                }
            }
        }
        private void OnDrawGizmosSelected()
        {
            if(_neighbors != null)
            {
                for(int i = 0; i < _neighbors.Count; ++i)
                {
                    if(_neighbors[i] == null)
                        continue;

                    // Ground-to-ground links draw white, and any other link draws red when the
                    // neighbor is higher and yellow when it is level or lower.
                    if(_type == NavWaypointType.Ground && _neighbors[i]._type == NavWaypointType.Ground)
                    {
                        Gizmos.color = Color.white;
                    }
                    else if(_neighbors[i].transform.position.y > transform.position.y)
                    {
                        Gizmos.color = Color.red;
                    }
                    else
                    {
                        Gizmos.color = Color.yellow;
                    }

                    Gizmos.DrawLine(transform.position, _neighbors[i].transform.position);
                }
            }
        }
    }
}
