/*
 * Specialises ContextualWindowStateBehaviour with MapEvent as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/MapEvent")]
public class MapEventStateBehaviour : ContextualWindowStateBehaviour<MapEvent> { }
