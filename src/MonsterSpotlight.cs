/*
 * A window showing a monster's drop portrait, logo, element colouring and evolution stars. The
 * back button handler is pushed while the window is enabled and popped when it is disabled, so a
 * back press closes it by triggering "Back" on WindowFlow.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterSpotlight : Window, IShowable<Definitions.MonsterDefinition>
{

  [SerializeField] private List<MonsterEvoStar> m_evoStars;
  [SerializeField] private ElementalColouring m_colouring;
  [SerializeField] private GameObjectResourceLoader m_monsterImage;
  [SerializeField] private GameObjectResourceLoader m_evoMonsterLogo;

  private Definitions.MonsterDefinition m_definition;


  void OnEnable( )
  {
    BackButtonHandler.Instance.PushAction(OnBackButtonPressed);
  }

  void OnDisable( )
  {
    BackButtonHandler.Instance.PopAction(OnBackButtonPressed);
  }

  /// <summary>
  /// Expects the definition's Payload to return a graphics group. The portrait and logo are loaded
  /// through resource loaders.
  /// </summary>
  public void Show(Definitions.MonsterDefinition definition)
  {
    m_definition = definition;

    m_colouring.CurrentElement = m_definition.Element.Identifier;

    MonsterManifest.MonsterGraphics graphicsGroup = definition.Payload.GetGraphics(definition);

    GameObjectResource image1 = graphicsGroup.DropPortrait;
    m_monsterImage.Resource = image1;

    m_evoMonsterLogo.Resource = graphicsGroup.MonsterLogo;


    foreach (MonsterEvoStar star in m_evoStars)
    {
        // A star is lit when its TierNumber is at or below the monster's tier, so a tier-2 monster
        // lights every star numbered 2 or lower.
        bool evolved = star.TierNumber <= definition.Type.Tier;
        star.Init(evolved);
    }

  }
  private void OnBackButtonPressed()
  {
    UIClose();
  }
  public void UIClose()
  {
    global::WindowFlow.Instance.Trigger("Back");
  }
}
