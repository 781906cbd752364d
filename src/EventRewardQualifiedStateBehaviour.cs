/*
 * Specialises ContextualWindowStateBehaviour with UIRewardEventWindow.Context as its context type.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/Event Reward Qualified")]
public class EventRewardQualifiedStateBehaviour : ContextualWindowStateBehaviour<UIRewardEventWindow.Context>
{
}
