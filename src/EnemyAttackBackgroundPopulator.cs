/*
 * On every enable, looks up the current battle's background ID and, if the manifest has graphics
 * for it, points the loader at the enemy-attack background; with no loader assigned or no match it
 * leaves the resource as it was.
 */
using UnityEngine;
using MelriLor.Core;

public class EnemyAttackBackgroundPopulator : MonoBehaviour
{
    [SerializeField] private SpriteRendererResourceLoader m_Background;
    [SerializeField] private SpriteRenderer m_SpriteRenderer;

    private void OnEnable()
    {
        if(m_Background)
        {
            string backgroundID = Singleton<BattleContext>.Instance.BackgroundId;
            BackgroundManifest.BackgroundGraphics backgroundGraphics = BackgroundsManifest.GetBackgroundGraphicsByName(backgroundID);
            if(backgroundGraphics != null)
            {
                m_Background.Resource = backgroundGraphics.EnemyAttackBackground;
            }
        }
    }
}
