/*
 * Specialises ContextualWindowStateBehaviour with a monster definition as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/New Spotlight")]
public class SpotlightStateBehaviour : ContextualWindowStateBehaviour<Definitions.MonsterDefinition> { }
