/*
 * Component base whose Start and Stop subclasses implement; Unity also calls Start.
 */
using UnityEngine;

public abstract class Effect : MonoBehaviour
{
	public abstract void Start();

	public abstract void Stop();
}
