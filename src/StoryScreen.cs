/*
 * Plays a story as a sequence of dialogue lines taken from the Start or End list, chosen by the
 * context type. Show sets up state and starts StoryCoroutine. For each line, the coroutine loads
 * the art through the context's populator, sets the text, plays enter triggers, and waits until
 * Continue advances m_index. Exit and enter animations for a character run only when the speaker
 * on that side differs between adjacent lines. After the last line, Exit either starts the first
 * battle or returns to the map, then marks the context ended and releases the back-button lock set
 * in Show.
 */
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core;
using MelriLor.FenbeLio;
using MelriLor.FenbeLio.Services;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class StoryScreen : WindowScene, IShowable<StoryScreenContext>
{
	public UberButton NextButton;
	public GameObject Darkenator;
	public GameObjectResourceLoader Background;
	public GameObjectResourceLoader LeftResource;
	public GameObjectResourceLoader RightResource;
	public GameObject SpeakerTitle;
	public Text SpeakerName;
	public SmartText SpeakerText;

	private int m_index;
	private StoryScreenContext m_context;
	private Definitions.StoryDefinition m_storyDefinition;
	private Definitions.DialogueDefinition m_dialogueDefinition;
	private List<Definitions.DialogueDefinition> m_currentList;
	private string m_playerName;

	public void Show(StoryScreenContext context)
	{
		//blocking modal to stop the escaping event from coming into play
		Singleton<BackButtonHandler>.Instance.ModalLock = true;
		gameObject.SetActive(true);
		m_context = context;
		m_index = 0;
		m_storyDefinition = m_context.Definition;
		if (m_context.Type == StoryType.MapNodeStart || m_context.Type == StoryType.EventStart)
		{
			m_currentList = m_storyDefinition.Start;
		}
		else if(m_context.Type == StoryType.MapNodeEnd || m_context.Type == StoryType.EventEnd)
		{
			m_currentList = m_storyDefinition.End;
		}
		var user = CoreObjectManager.ServiceManager.GetService<UserService>();
		if (user != null && user.CurrentUser != null)
		{
			m_playerName = user.CurrentUser.Name;
		}
		StartCoroutine(StoryCoroutine());
	}
	
	private IEnumerator StoryCoroutine()
	{
		Animator.SetTrigger("StoryEnter");
		// Both start true so that the first line's characters always play their enter animation.
		bool leftCharacterChanged = true;
		bool rightCharacterChanged = true;
		int nextIndex;

		while  (m_index < m_currentList.Count)
		{
			yield return InitSpeech();
			SetText();

			if (m_index == 0)
			{
				Animator.SetTrigger("SpeechEnter");
			}

			var hasLeftCharacter = !string.IsNullOrEmpty(m_dialogueDefinition.Left);
			var hasRightCharacter = !string.IsNullOrEmpty(m_dialogueDefinition.Right);

			if (hasLeftCharacter && leftCharacterChanged)
			{
				Animator.SetTrigger("CharacterLeftEnter");
			}
			if (hasRightCharacter && rightCharacterChanged)
			{
				Animator.SetTrigger("CharacterRightEnter");
			}

			nextIndex = m_index + 1;

			NextButton.ButtonState = ButtonType.CTP;

			// Continue increments m_index, which releases this wait; NextButton is made clickable
			// just before so the player can advance.
			yield return new WaitUntil(() => nextIndex == m_index);

			if (m_index < m_currentList.Count)
			{
				// Compares the line just shown with the next one. If Left is A and then A, the
				// left character neither exits nor re-enters. If it is A and then B, A exits here
				// and the next pass plays B's enter.
				leftCharacterChanged = m_dialogueDefinition.Left != m_currentList[m_index].Left;
				rightCharacterChanged = m_dialogueDefinition.Right != m_currentList[m_index].Right;
			}
			else
			{
				// Past the last line, every character present plays its exit.
				leftCharacterChanged = true;
				rightCharacterChanged = true;
			}

			var wait = false;

			if (hasLeftCharacter && leftCharacterChanged)
			{
				Animator.SetTrigger("CharacterLeftExit");
				wait = true;
			}
			if (hasRightCharacter && rightCharacterChanged)
			{
				Animator.SetTrigger("CharacterRightExit");
				wait = true;
			}

			if (wait)
			{
				// Gives the exit animations a short time to play before the next pass populates
				// the next line's art.
				yield return new WaitForSeconds(0.2f);
			}
		}
		yield return Exit();
	}

	private IEnumerator InitSpeech()
	{
		m_dialogueDefinition = m_currentList[m_index];

		yield return m_context.Populator.Populate(this, m_dialogueDefinition);
		Darkenator.SetActive(false);

		// Runs for every line while FirstBattle is set, not only for the first line.
		if (m_context.FirstBattle)
		{
			BootLoader.Instance.Loaded();
		}
	}

	private void SetText()
	{
		Funnel.Track(m_dialogueDefinition.LocalizationId);
		SpeakerText.text = Localization.Instance.TranslateWithParameter(m_dialogueDefinition.LocalizationId, m_playerName);
		SpeakerName.text = m_dialogueDefinition.LocalizedSpeakerName;
		SpeakerTitle.SetActive(SpeakerName.text != string.Empty);
	}

	public void Continue()
	{
		m_index++;
		NextButton.ButtonState = ButtonType.Inactive;
	}

	private IEnumerator Exit()
	{
		if (m_context.FirstBattle)
		{
			// The player's monsters are copied before SetupBattle so they can be put back into
			// PlayerMonsterDefinitions afterwards, replacing its contents.
			var playerMonsters = new List<Definitions.MonsterDefinition>(PlayerState.Instance.Monsters);
			var battleEvent = BattleContext.Instance;

			battleEvent.SetupBattle(m_context.Node);

			//Restore player monsters for real battle (manual pve)
			battleEvent.PlayerMonsterDefinitions.Clear();
			battleEvent.PlayerMonsterDefinitions.AddRange(playerMonsters);

			battleEvent.StartBattle();
			BootLoader.Instance.Loading(false);
		}
		else if (m_context.Type == StoryType.MapNodeStart)
		{
			Animator.SetTrigger("StoryExit");
			yield return new WaitForSeconds(0.5f);
			Trigger("MapNode", m_context.Node);
		}
		else
		{
			Animator.SetTrigger("StoryExit");
			yield return new WaitForSeconds(0.5f);
			Trigger("Map");
		}

		m_context.StoryEnded = true;
		Singleton<BackButtonHandler>.Instance.ModalLock = false;
	}
}
