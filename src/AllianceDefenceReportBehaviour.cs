/*
 * Window state asset that shows its window with an AllianceRaidDefenseReport context.
 */
using MM.Online.Models;
using UnityEngine;

[CreateAssetMenu(menuName = "States/Alliance Defence Report Behaviour")]
public class AllianceDefenceReportBehaviour : ContextualWindowStateBehaviour<AllianceRaidDefenseReport> {}
