/*
 * Shows the attacking enemy's cutout, spawned from the object pool under a locator, and returns it
 * to the pool whenever this object is disabled.
 */
using UnityEngine;

public class EnemyAttackCutout : MonoBehaviour
{
    [SerializeField] private Animator m_animator;
    [SerializeField] private Transform m_monsterLocator;

    private GameObject m_monsterCutout;

    private static int s_dissapearTrigger = Animator.StringToHash("Disappear");

    public void Show(Monster monster)
    {
        // A monster without a cutout still activates the panel, just with nothing spawned in it.
        if (monster.Graphics.EnemyCutout != null)
        {
            m_monsterCutout = SceneSingleton<ObjectPool>.Instance.Spawn(monster.Graphics.EnemyCutout, m_monsterLocator);
        }
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        // Hiding only triggers the Disappear animation; the pooled cutout is released in
        // OnDisable.
        m_animator.SetTrigger(s_dissapearTrigger);
    }

    void OnDisable()
    {
        if (m_monsterCutout != null)
        {
            SceneSingleton<ObjectPool>.Instance.Despawn(m_monsterCutout);
            m_monsterCutout = null;
        }
    }
}
