/*
 * Specialises ContextualWindowStateBehaviour with UMonsterDetailsContext as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/Monster Details")]
public class MonsterDetailsStateBehaviour : ContextualWindowStateBehaviour<UMonsterDetailsContext> { }
