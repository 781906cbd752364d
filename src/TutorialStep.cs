/*
 * A ScriptableObject holding one tutorial step's content and layout: dialogue keys, indicator text
 * and prefab, character, offsets, mask size and delay. Executed is a flag kept only while running,
 * whereas ExecutedOnce is stored per user under the asset's name through PrivateUserStateService.
 */
using System;
using System.Collections.Generic;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using UnityEngine;

public class TutorialStep : ScriptableObject
{
  public List<string> DialogueKeys;
  public string IndicatorText;
  public Color DarkenatorColor;
  public bool IndicatorTap;
  public GameObject Indicator;
  public GameObjectResource Character;
  public string CharacterName;
  public Vector3 IndicatorOffset;
  public Vector3 SpeechOffset;
  public Sprite MaskTexture;
  public int MaskWidth;
  public int MaskHeight;
  public Vector3 MaskOffset;
  public float Delay;
  public bool UseHoleForRaycastUnblock;

  /// <summary>
  /// Not serialized, so it is not saved with the asset; TutorialView.Finish sets it on the step
  /// being shown.
  /// </summary>
  [System.NonSerialized]
  public bool Executed;

  public bool ExecutedOnce
  {
    get
    {
      var serv = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
      // The asset's name is the storage key, so renaming a step asset loses its saved state.
      var userStateKey = this.name;
      var data = serv.GetUserStateData(userStateKey);
      // Missing data reads as false.
      var shown = data != null ? Convert.ToBoolean(data) : false;
      return shown;
    }

    set
    {
      var service = CoreObjectManager.ServiceManager.GetService<PrivateUserStateService>();
      service.SetUserStateData(this.name, value);
      // Each assignment writes the user state to local storage at once.
      service.StoreLocalDataLocally();
    }
  }
}
