/*
 * Window state asset that shows its window with a UIEventButton as context.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "States/Event Reward Collect")]
public class EventRewardCollectStateBehaviour : ContextualWindowStateBehaviour<UIEventButton>
{
}
