/*
 * Sets the monster-select background sprite from the battle's background id via the manifest
 * lookup; nothing changes when the loader is unassigned or the id has no entry.
 */
using UnityEngine;

public class BackgroundImagePopulator : MonoBehaviour
{
    public SpriteResourceLoader Background;

    void OnEnable()
    {
        if (Background)
        {
            string backgroundId = MelriLor.Core.Singleton<BattleContext>.Instance.BackgroundId;
            BackgroundManifest.BackgroundGraphics backgroundGraphics = BackgroundsManifest.GetBackgroundGraphicsByName(backgroundId);

            if(backgroundGraphics != null)
                Background.Resource = backgroundGraphics.MonsterSelectBackground;
        }
    }
}
