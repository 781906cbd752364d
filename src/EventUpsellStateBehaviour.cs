/*
 * Specialises ContextualWindowStateBehaviour with UpsellContext as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/EventUpsell")]
public class EventUpsellStateBehaviour : ContextualWindowStateBehaviour<UpsellContext> { }
