/*
 * Prepares the gacha portal scene. It loads the manifest and the monster factory, resolves the
 * summoned monster's graphics from GachaContext, waits up to five seconds for the portrait to
 * load, then hands off to GachaPortal.Play. OnDisable releases the retained portrait and destroys
 * GachaContext.
 */
using System.Collections;
using MelriLor.Core;
using UnityEngine;

public class GachaPortalLoader : MonoBehaviour, ISceneLoader
{
    private Definitions.MonsterDefinition m_monster;
    private GameObjectResource m_monsterGacha;

    [SerializeField] private GachaPortal m_gachaPortal;
    [SerializeField] private GameObjectResourceLoader m_gachaMonsterLocator;
    [SerializeField] private GameObjectResourceLoader m_gachaMonsterLogoLocator;
    [SerializeField] private Camera m_gachaCamera;

    public IEnumerator Load()
    {
        yield return GameManifest.Load();
        yield return Singleton<MonsterFactory>.Instance.Load();

        m_monster = Singleton<GachaContext>.Instance.Monster;
        var gfx = m_monster.Payload.GetGraphics(m_monster);
        m_monsterGacha = gfx.GachaPortrait;

        SceneSingleton<WindowManager>.Instance.Camera = m_gachaCamera;
        m_gachaMonsterLogoLocator.Resource = gfx.MonsterLogo;

        Coroutine loader = StartCoroutine(m_monsterGacha.Retain());
        // Uses real time, so the time scale does not affect the timeout. Example: starting at 10.0
        // s, it gives up after 15.0 s.
        float maxTime = Time.realtimeSinceStartup + 5.0f;
        yield return new WaitUntil(() => m_monsterGacha.ResourceLoaded || Time.realtimeSinceStartup > maxTime);
        if (!m_monsterGacha.ResourceLoaded)
        {
            StopCoroutine(loader);
        }

        // Assigned whether or not the load finished before the timeout.
        m_gachaMonsterLocator.Resource = m_monsterGacha;

        if (SceneSingleton<BootLoader>.Exists)
            SceneSingleton<BootLoader>.Instance.Loaded();

        m_gachaPortal.Play(m_monster);
    }

    public IEnumerator Unload()
    {
        yield break;
    }

    private void OnDisable()
    {
        if (m_monsterGacha)
        {
            m_monsterGacha.Release();
        }

        // GachaPortal.Finish reads Shards from this context, so it is destroyed only here, when
        // the scene is disabled.
        if (Singleton<GachaContext>.Exists)
        {
            Destroy(Singleton<GachaContext>.Instance);
        }
    }
}
