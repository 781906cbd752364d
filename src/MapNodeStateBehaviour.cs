/*
 * Specialises ContextualWindowStateBehaviour with MapNode as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/Map Node")]
public class MapNodeStateBehaviour : ContextualWindowStateBehaviour<MapNode> { }
