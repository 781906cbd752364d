/*
 * Window state asset that shows its window with an AllianceLabWeeklyPayout context.
 */
using MM.Online.Models;
using UnityEngine;

[CreateAssetMenu(menuName = "States/Alliance Payout Behaviour")]
public class AllianceWeeklyPayoutBehaviour : ContextualWindowStateBehaviour<AllianceLabWeeklyPayout> {}
