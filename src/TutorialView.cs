/*
 * A scene-wide overlay that presents one step at a time. Show records the owner and step, locks
 * the back button, and turns on the delay panel and raycast blocking. After a frame and the step's
 * Delay, it shows the base panel and the first dialogue line. Click advances through DialogueKeys,
 * and after the last line ShowIndicator places the mask hole, indicator prefab and text around the
 * owner. Finish tears everything down, marks the step Executed and raises Finished; a new Show
 * replaces the current step without finishing it.
 */
using System;
using System.Collections;
using MelriLor.Core;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class TutorialView : SceneSingleton<TutorialView>
{
  public Canvas Canvas;
  public Animator Animator;
  public GameObject BasePanel;
  public GameObject DelayPanel;
  public GameObject SpeechPanel;
  public GameObject IndicatorTextPanel;
  public Image Darkenator;
  public SmartText Dialogue;
  public SmartText IndicatorText;
  public GameObjectResourceLoader Character;
  public Text CharacterName;
  public Image Hole;
  public TutorialRaycaster Raycaster;
  public GameObject NextButton;
  /// <summary>
  /// Starts as an empty delegate, so Finished() can be invoked without a null check.
  /// </summary>
  public event Action Finished = () => {};

  /// <summary>
  /// True from Show until Finish; the triggers read it to tell whether a hint is on screen.
  /// </summary>
  public bool Viewing { get; private set; }

  GameObject m_indicator;
  TutorialObject m_owner;
  TutorialStep m_step;
  /// <summary>
  /// Counts the dialogue lines shown so far for the current step.
  /// </summary>
  int m_dialogueCount;
  Vector3 m_initialPosition;

  IEnumerator Start()
  {
    // Waits until the end of the frame so the panel's laid-out position is stored as the base for
    // SpeechOffset.
    yield return new WaitForEndOfFrame();
    m_initialPosition = IndicatorTextPanel.transform.position;
  }

  public void Show(TutorialObject owner, TutorialStep step)
  {
    Singleton<BackButtonHandler>.Instance.ModalLock = true;

    MM.Log.DebugYellow("Show: " + step.name);
    m_owner = owner;
    m_step = step;
    m_dialogueCount = 0;
    m_indicator = null;
    Viewing = true;
    DelayPanel.SetActive(true);
    Raycaster.CanBlock = true;
    Darkenator.color = step.DarkenatorColor;
    Character.Resource = step.Character;
    IndicatorTextPanel.SetActive(false);
    IndicatorTextPanel.SetActive(false);
    Hole.gameObject.SetActive(false);
    StartCoroutine(ShowAfterFrame());
  }

  IEnumerator ShowAfterFrame()
  {
    yield return new WaitForEndOfFrame();
    yield return new WaitForSeconds(m_step.Delay);
    DelayPanel.SetActive(false);
    BasePanel.SetActive(true);

    ShowNextDialogueOrIndicator();
  }

  void ShowNextDialogueOrIndicator()
  {
    if (m_dialogueCount < m_step.DialogueKeys.Count)
    {
      NextButton.SetActive(true);
      var key = m_step.DialogueKeys[m_dialogueCount];
      Dialogue.text = Singleton<Localization>.Instance.Translate(key);
      m_dialogueCount++;
      CharacterName.SetText(m_step.CharacterName);
      Funnel.Track(key);
      
      // The animator flags are raised with the first line only; later lines just swap the text.
      if (m_dialogueCount == 1)
      {
        Animator.SetBool("CharacterLeft", true);
        Animator.SetBool("Dialogue", true);
      }
    }
    else
    {
      NextButton.SetActive(false);
      Animator.SetBool("CharacterLeft", false);
      Animator.SetBool("Dialogue", false);
      ShowIndicator();
    }
  }

  void ShowIndicator()
  {
    // A step shown without an owner ends as soon as its dialogue is done.
    if (m_owner == null)
    {
      Finish();
      return;
    }

    if (m_step.UseHoleForRaycastUnblock)
    {
      Raycaster.AddTarget(Hole.GetComponent<TutorialObject>());
    }
    else
    {
      Raycaster.AddTarget(m_owner);
    }

    if (m_step.MaskTexture != null)
    {
      Hole.sprite = m_step.MaskTexture;
      Hole.gameObject.SetActive(true);
      var rect = Hole.GetComponent<RectTransform>();
      rect.sizeDelta = new Vector2(m_step.MaskWidth, m_step.MaskHeight);

      Vector3 screenPos = SceneSingleton<WindowManager>.Instance.Camera.WorldToScreenPoint(m_owner.transform.position);
      // MaskOffset is scaled by the canvas scale factor before it is added to the owner's screen
      // position.
      Hole.transform.position = screenPos + m_step.MaskOffset * Canvas.scaleFactor;
    }

    // The m_indicator check stops repeated ShowIndicator calls from spawning more than one
    // indicator.
    if (m_step.Indicator != null && m_indicator == null)
    {
      var rect = GetComponent<RectTransform>();
      Vector3 screenPosition = SceneSingleton<WindowManager>.Instance.Camera.WorldToViewportPoint(m_owner.transform.position);

      // Viewport coordinates run from 0 to 1, so for an owner at (0.5, 0.25) in a 640 by 1136 rect
      // this gives (320, 284) before IndicatorOffset is added.
      float x = rect.rect.width * screenPosition.x;
      float y = rect.rect.height * screenPosition.y;

      x += m_step.IndicatorOffset.x;
      y += m_step.IndicatorOffset.y;

      m_indicator = Instantiate(m_step.Indicator);
      m_indicator.transform.SetParent(transform, false);
      m_indicator.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
      m_indicator.gameObject.SetActive(true);
    }
    
    if (!string.IsNullOrEmpty(m_step.IndicatorText))
    {
      IndicatorTextPanel.SetActive(true);
      IndicatorText.text = Singleton<Localization>.Instance.Translate(m_step.IndicatorText);
      Funnel.Track(m_step.IndicatorText);
      // Scales SpeechOffset by screen height relative to 1136 pixels; on a 2272-pixel-tall screen
      // an offset of 50 becomes 100.
      var delta = Screen.height/1136f;
      var aux = m_step.SpeechOffset*delta;
      IndicatorTextPanel.transform.position = m_initialPosition + aux;
      Animator.SetBool("Indicator", true);
    }
    Raycaster.CanBlock = true;
  }

  public void Finish()
  {
    // With no step showing, this still raises Finished and releases the back button lock.
    if (Viewing)
    {
      MM.Log.DebugYellow("Finish: " + m_step.name);
      m_step.Executed = true;
      Animator.SetBool("Indicator", false);
      Animator.SetBool("CharacterLeft", false);
      Animator.SetBool("Dialogue", false);
      Raycaster.Clear();
      BasePanel.SetActive(false);
      DelayPanel.SetActive(false);
      if (m_indicator != null)
      {
        Destroy(m_indicator);
      }
      m_indicator = null;
      m_step = null;
      m_owner = null;
      Viewing = false;
    }

    Finished();
    
    Singleton<BackButtonHandler>.Instance.ModalLock = false;
  }

  public void Click()
  {
    // After the last line m_dialogueCount equals the key count, so the next click goes on to
    // ShowIndicator.
    if (m_dialogueCount <= m_step.DialogueKeys.Count)
    {
      ShowNextDialogueOrIndicator();
    }
  }
}
