/*
 * Specialises ContextualWindowStateBehaviour with MMStoreProduct as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/StoreThanks")]
public class StoreThanksStateBehaviour : ContextualWindowStateBehaviour<MMStoreProduct> { }
