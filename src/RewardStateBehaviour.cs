/*
 * Specialises ContextualWindowStateBehaviour with RewardContext as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/StoreThanks")]
public class RewardStateBehaviour : ContextualWindowStateBehaviour<RewardContext> { }
