/*
 * Specialises ContextualWindowStateBehaviour with MonsterEvolutionContext as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/MonsterEvo")]
public class MonsterEvoStateBehaviour : ContextualWindowStateBehaviour<MonsterEvolutionContext> { }
