/*
 * Inspector-set camera tween targets for each battle shot, from origin through attack, final-blow
 * and enemy-attack framings.
 */
using UnityEngine;

public class CameraBattlePositions : MonoBehaviour
{
	public AnimTweenTarget Origin;
	public AnimTweenTarget AttackPick;
    public AnimTweenTarget AttackZoom;
    public AnimTweenTarget FinalBlowStart;
    public AnimTweenTarget FinalBlowZoom;
	public AnimTweenTarget EnemyAttack;
}
