/*
 * Window state asset that shows its window with an AllianceAttackData context.
 */
using MM.Online.Models;
using UnityEngine;
using MM.Online;

[CreateAssetMenu(menuName = "States/Alliance Attack")]
public class AllianceAttackStateBehaviour : ContextualWindowStateBehaviour<AllianceAttackData> {}
