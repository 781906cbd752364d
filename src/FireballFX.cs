/*
 * Fireball projectile that turns to face a target point, then moves to it in a straight line over
 * EffectTime seconds and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FireballFX : ActiveSkillEffect
{
    private Vector3 TargetPosition;

	public void ShootFireball(Vector3 target)
	{
		StartCoroutine(MoveToTarget(target));
	}

    public IEnumerator MoveToTarget(Vector3 target)
    {
		TargetPosition	= target;
        Vector3 startPos = transform.position;
        float t = 0f;
        
        // Atan2 of the offset gives the heading; for example, a target straight above yields 90
        // degrees about Z.
        float AngleRad = Mathf.Atan2(TargetPosition.y - transform.position.y, TargetPosition.x - transform.position.x);
        float AngleDeg = (180 / Mathf.PI) * AngleRad;
        transform.rotation = Quaternion.Euler(0, 0, AngleDeg);

        while (t < EffectTime)
        {
            t += Time.deltaTime;
            // On the last frame t / EffectTime can pass 1, but Lerp clamps it, so the fireball
            // stops exactly on the target.
            transform.position = Vector3.Lerp(startPos, TargetPosition, t / EffectTime);
            yield return 0;
        }

        Destroy(this.gameObject);
    }

}
