/*
 * Window state asset that shows its window with a cleanup reward response context.
 */
using MM.Online;
using UnityEngine;

[CreateAssetMenu(menuName = "States/EventUpsell")]
public class CleanUpRewardStateBehaviour : ContextualWindowStateBehaviour<MapService.CleanupRewardResponse> {}
