/*
 * An effect whose start does nothing and whose stop destroys its whole GameObject.
 */
using UnityEngine;

public class GameObjectEffect : Effect
{
    public override void Start()
    {
    }
    
    public override void Stop()
    {
        Object.Destroy(gameObject);
    }
}
