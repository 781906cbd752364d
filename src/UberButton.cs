/*
 * Drives a button's look and behaviour from a ButtonType state. Each state change is pushed to the
 * Animator's ButtonType integer, the Button's interactable flag and an optional audio trigger.
 * ShowLoading saves the current state and switches to Loading; while Loading, further state sets
 * are cached and HideLoading restores the latest one. Pointer handlers toggle a Pressed bool, and
 * highlighting toggles a Highlight bool. When flagged, the button registers with a back-button
 * handler on enable and unregisters on disable, and it invokes its click on back unless it is
 * Inactive or Loading.
 */
using UnityEngine;
using MelriLor.Core;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.EventSystems;

public class UberButton : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerUpHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
	
	public class ChangeAnimState
	{
		public string ChangeTransition;
		public string NewState;
	}
	
	[SerializeField]
	private ButtonType m_currentState;

	[SerializeField]
	private bool m_isHighlighted;

	[SerializeField]
	private bool m_isBackbuttonListener;

	[SerializeField]
	private GameObject m_newContainer;

	private Animator m_animator;

	private AudioButtonTrigger m_audioTrigger;

	private Button m_button;

	private bool m_disabled;

	/// <summary>
	/// None marks that no state is cached; any other value is the state HideLoading will restore.
	/// </summary>
	private ButtonType m_previousState = ButtonType.None;

	private bool m_pointerIsDown = false;

	public ButtonType ButtonState
	{
		get
		{
			return m_currentState;
		}

		set
		{
			ButtonType type = value;
	
			// Caches only while a ShowLoading is pending. For example, calling ShowLoading from
			// state A and then setting B stores B, so HideLoading lands on B rather than A.
			if (m_previousState != ButtonType.None && m_currentState == ButtonType.Loading)
			{
				// Cache new state and restore on HideLoading
				m_previousState = type;
				return;
			}
			
			if (m_currentState != type)
			{
				m_currentState = type;
				OnButtonStateChange(m_currentState);
			}
			
		}
	}
	
	public Button Button
	{
		get
		{
			if (m_button == null)
			{
				m_button = GetComponent<Button>();
			}
			
			return m_button;
		}
	}

	public bool IsHighlighted
	{
		get
		{
			return m_isHighlighted;
		}

		set
		{
			bool highlight = value;
			if (highlight != m_isHighlighted)
			{
                m_isHighlighted = highlight;
				m_animator.enabled = true;
				m_animator.SetBool("Highlight", highlight);
			}
		}
	}

	void Awake()
	{
		m_animator = GetComponent<Animator>();
		m_audioTrigger = GetComponent<AudioButtonTrigger>();
		m_button = GetComponent<Button>();
	}

	public void ShowLoading()
	{
		// If the button is already Loading, this caches Loading itself, so HideLoading leaves it
		// in Loading.
		m_previousState = m_currentState;
		ButtonState = ButtonType.Loading;
	}
	
	public void HideLoading()
	{
		// Restore cached state
		ButtonType newState = m_previousState;
		// Cleared before the setter runs, so the setter applies the state instead of caching it
		// again.
		m_previousState = ButtonType.None;
		ButtonState = newState;
	}

	void SetAudioState(ButtonType state)
	{
		if (m_audioTrigger != null)
		{
			m_audioTrigger.SetType(state);
		}
	}

	void OnEnable()
	{
        // We have to handle this incase the button is pressed, disabled and then
        // fades back in. In this case button states may have changed when it was disabled.
        OnButtonStateChange(m_currentState);
        m_animator.SetBool("Highlight", m_isHighlighted);
		if (m_isBackbuttonListener)
		{
			string path = "Enable " + GetPath(transform);
			BackButtonHandler.Instance.PushAction(OnBackButtonPressed);
		}
		// Resets press tracking so that a press interrupted by disabling does not leave a stale
		// pressed state.
		m_pointerIsDown = false;
	}

	/// <summary>
	/// Builds a slash-separated hierarchy path; for example, Play under Menu under Canvas gives
	/// "/Canvas/Menu/Play".
	/// </summary>
	string GetPath(Transform current)
	{
		if (current.parent == null)
		{
			return "/" + current.name;
		}
		return GetPath(current.parent) + "/" + current.name;
	}
	
	void OnDisable()
	{
		if (m_isBackbuttonListener)
		{
			string path = "Disable " + GetPath(transform);
			BackButtonHandler.Instance.PopAction(OnBackButtonPressed);
		}
		m_pointerIsDown = false;
	}
	
	private void OnBackButtonPressed()
	{
		if(m_currentState != ButtonType.Inactive && m_currentState != ButtonType.Loading)
		{
			Button.onClick.Invoke();
		}
	}
	
	private void OnButtonStateChange(ButtonType type)
	{
		if (m_animator)
		{
            m_animator.enabled = true;
			m_animator.SetInteger("ButtonType", (int)type);
		}
		
		if (m_button != null)
		{
			// Inactive and Loading are the only states that block clicks.
			m_button.interactable = !(type == ButtonType.Inactive || type == ButtonType.Loading);
		}
		
		SetAudioState(type);
	}

	public void ToggleHighlight()
	{
		IsHighlighted = !IsHighlighted;
	}

	public void MakeNew(string newState)
	{
		if( m_button )
		{
			m_disabled = false;
			m_button.interactable = true;
		}
	}
	
	public void MakeDisabled (string newState)
	{
		if( m_button )
		{
			m_disabled = true;

			m_button.interactable = false;
			
			// Fires the generic ChangeState trigger, then the trigger named by newState.
			TriggerAnimation( "ChangeState" );
			TriggerAnimation( newState );
		}
	}
	
	void TriggerAnimation( string anim )
	{
		if(m_animator != null)
		{
            m_animator.enabled = true;
			m_animator.SetTrigger(anim);
		}
	}
	
	public void SetNewNotification(bool isNew)
	{
		if (m_newContainer)
		{
			m_newContainer.SetActive(isNew);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{	
		m_pointerIsDown = true;
		if(m_animator != null)
		{
            m_animator.enabled = true;
			m_animator.SetBool("Pressed", true);
		}
	}

	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{
		// Restores the pressed look when a held pointer re-enters after OnPointerExit cleared it.
		if( m_pointerIsDown && m_animator != null )
		{
            m_animator.enabled = true;
            m_animator.SetBool("Pressed", true);
		}
	}

	void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
	{
	}

	void IDragHandler.OnDrag(PointerEventData eventData)
	{	
	}

	void IEndDragHandler.OnEndDrag(PointerEventData eventData)
	{
    }

	public void OnPointerUp( PointerEventData eventData )
	{
		// Only a press that started on this button is released here.
		if(m_pointerIsDown)
		{
			if(m_animator != null)
			{
                m_animator.enabled = true;
				m_animator.SetBool("Pressed", false);
			}
			
			m_pointerIsDown = false;
		}
	}

	public void OnPointerExit( PointerEventData eventData)
	{
		// Clears Pressed but keeps m_pointerIsDown, so OnPointerEnter can show the button pressed
		// again.
		if(m_animator != null)
		{
            m_animator.enabled = true;
			m_animator.SetBool("Pressed", false);
		}
	}
}
