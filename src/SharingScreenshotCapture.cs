/*
 * Popup that, when opened with a monster definition, fills a share card with stars, class, stats,
 * element colouring, portrait and logo. It renders the card through a dedicated camera and passes
 * that camera's target texture to SocialShareManager for sharing. It then restores the canvas
 * camera, releases resources and goes back. Open only starts the coroutine and returns true at
 * once, and the request blocker stays up until the coroutine ends.
 */
using MelriLor.Core;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using MM;
using Definitions;

public class SharingScreenshotCapture : Popup<MonsterDefinition>
{
    [SerializeField] private GameObject[] m_Stars;
    [SerializeField] private LocalizeText m_classText;
    [SerializeField] private Text m_DamageText;
    [SerializeField] private Text m_ArmorText;
    [SerializeField] private Text m_CriticalText;
    [SerializeField] private Text m_MaxHPText;
    [SerializeField] private Text m_LevelText;
    [SerializeField] private ElementalColouring m_elementalColouring;
    private MonsterDefinition m_monsterDefiniton;
    [SerializeField] private GameObjectResourceLoader m_monsterPortrait;
    [SerializeField] private GameObjectResourceLoader m_monsterLogo;
    [SerializeField] private SpriteResourceLoader m_classIcon;
    [SerializeField] private Camera m_shareRenderCamera;
    [SerializeField] private Canvas m_shareCanvas;

    public override bool Open(MonsterDefinition def)
    {
        m_monsterDefiniton = def;
        StartCoroutine(PopulateAndShare());
        return true;
    }

    private IEnumerator PopulateAndShare()
    {
        SceneSingleton<RequestBlockerScreen>.Instance.Show();

        var lastCamera = m_shareCanvas.worldCamera;
        // Pointing the canvas at the share camera makes the card render into that camera's target
        // texture; the previous camera is restored after sharing.
        m_shareCanvas.worldCamera = m_shareRenderCamera;

        int monsterStars = m_monsterDefiniton.Evo.Tier;
        int i = 0;
        foreach(GameObject star in m_Stars)
        {
            // The first Tier stars are shown: Tier 3 with five star objects turns on indices 0–2.
            star.SetActive(i < monsterStars);
            i++;
        }

        MonsterManifest.MonsterGraphics graphics = m_monsterDefiniton.Payload.GetGraphics(m_monsterDefiniton);
        SpriteResource ClassIconResource = m_monsterDefiniton.Payload.ShareClassIcon;
        GameObjectResource PortraitResource = graphics.BattlePortrait;
        GameObjectResource MonsterLogoResource = graphics.MonsterLogo;

        // Each resource is retained before it is handed to a loader and released only after the
        // share completes.
        yield return ClassIconResource.Retain();
        yield return PortraitResource.Retain();
        yield return MonsterLogoResource.Retain();

        m_classIcon.Resource = ClassIconResource;
        m_classText.SetKey(m_monsterDefiniton.Subtype.Subtype.ToUpper());
        m_monsterPortrait.Resource = PortraitResource;
        m_monsterLogo.Resource = MonsterLogoResource;

        m_elementalColouring.CurrentElement = m_monsterDefiniton.Element.Identifier;

        m_DamageText.text = LocalizationUtils.FormatNumber(m_monsterDefiniton.Damage, "n0");
        m_ArmorText.text = LocalizationUtils.FormatNumber(m_monsterDefiniton.Armour, "n0");
        // Critical is a fraction: 0.25 becomes 25, formatted with "n", plus "%".
        m_CriticalText.text = LocalizationUtils.FormatNumber(m_monsterDefiniton.Critical * 100.0f, "n") + "%";
        m_MaxHPText.text = LocalizationUtils.FormatNumber(m_monsterDefiniton.MaxHealth, "n0");
        m_LevelText.text = LocalizationUtils.FormatNumber(m_monsterDefiniton.Subtype.Level, "n0");

        // Waiting for end of frame applies this frame's updates to the card before the manual
        // Render.
        yield return new WaitForEndOfFrame();
        m_shareRenderCamera.Render();

        // The share may end early if permission is refused or sharing is unavailable; the cleanup
        // below runs either way.
        yield return Singleton<SocialShareManager>.Instance.DoMonsterDetailsShare(m_shareRenderCamera.targetTexture, m_monsterDefiniton.LocalizedName);

        m_shareCanvas.worldCamera = lastCamera;

        ClassIconResource.Release();
        PortraitResource.Release();
        MonsterLogoResource.Release();

        SceneSingleton<RequestBlockerScreen>.Instance.Hide();
        Singleton<WindowFlow>.Instance.Trigger("Back");
    }
}
