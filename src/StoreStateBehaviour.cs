/*
 * Specialises ContextualWindowStateBehaviour with StoreScreenContext as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/Store")]
public class StoreStateBehaviour : ContextualWindowStateBehaviour<StoreScreenContext> { }
