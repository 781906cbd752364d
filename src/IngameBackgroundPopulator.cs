/*
 * On enable, points the loader at the manifest's battle background for the current background ID,
 * leaving it untouched when the loader is unset or the ID has no entry.
 */
using UnityEngine;
using MelriLor.Core;

public class IngameBackgroundPopulator : MonoBehaviour
{
    public GameObjectResourceLoader Background;

    void OnEnable()
    {
        if(Background)
        {
            string backgroundID = Singleton<BattleContext>.Instance.BackgroundId;
            BackgroundManifest.BackgroundGraphics backgroundGraphics = BackgroundsManifest.GetBackgroundGraphicsByName(backgroundID);
            if(backgroundGraphics != null)
            {
                Background.Resource = backgroundGraphics.BattleBackground;
            }
        }
    }
}
