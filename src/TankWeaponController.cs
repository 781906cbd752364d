/*
 * Fires on Space by playing the Animation and spawning one projectile at the nozzle. Presses are
 * ignored while the animation is still playing.
 */
using UnityEngine;

public class TankWeaponController : MonoBehaviour 
{
	public TankProjectile ProjectilePrefab;
	public Transform Nozzle;
		
	Animation _animation;

	void Awake () 
	{
		_animation = GetComponent<Animation>();
	}

	void Update () 
	{
		if(!_animation.isPlaying && Input.GetKeyDown(KeyCode.Space))
		{
			_animation.Play();
			Instantiate(ProjectilePrefab, Nozzle.position, Nozzle.rotation);
		}
	}
}
