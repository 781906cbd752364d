// Stand-in for UnityEngine.Animator, AnimatorStateInfo, StateMachineBehaviour and Animation (Unity engine): keeps
// parameters, plays nothing. With no controller to run, every state counts as finished: the current state is the
// last one Play'd, else "End", at normalized time 1. The controller's behaviours are the asset's "m_behaviours": the
// frame after the animator is enabled, triggered or played, it reaches its end state and enters them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		static readonly int s_endState = StringToHash("End");
		Dictionary<int, object> m_parameters = new Dictionary<int, object>();
		int m_state = s_endState;
		StateMachineBehaviour[] m_behaviours = new StateMachineBehaviour[0];
		bool m_ended;

		public float speed { get; set; } = 1f;

		internal override void OnCloned(GameObject owner)
		{
			base.OnCloned(owner);
			m_parameters = new Dictionary<int, object>(m_parameters);
			m_behaviours = m_behaviours.Select(b => Instantiate(b)).ToArray();
		}

		public static int StringToHash(string name)
		{
			return (int)Crc32.Compute(System.Text.Encoding.UTF8.GetBytes(name ?? ""));
		}

		public void SetBool(string name, bool value)
		{
			SetBool(StringToHash(name), value);
		}

		public void SetBool(int id, bool value)
		{
			m_parameters[id] = value;
		}

		public bool GetBool(string name)
		{
			return GetBool(StringToHash(name));
		}

		public bool GetBool(int id)
		{
			return m_parameters.TryGetValue(id, out object value) && value is bool b && b;
		}

		public void SetInteger(string name, int value)
		{
			SetInteger(StringToHash(name), value);
		}

		public void SetInteger(int id, int value)
		{
			m_parameters[id] = value;
		}

		public int GetInteger(string name)
		{
			return GetInteger(StringToHash(name));
		}

		public int GetInteger(int id)
		{
			return m_parameters.TryGetValue(id, out object value) && value is int i ? i : 0;
		}

		public void SetFloat(string name, float value)
		{
			SetFloat(StringToHash(name), value);
		}

		public void SetFloat(int id, float value)
		{
			m_parameters[id] = value;
		}

		public float GetFloat(string name)
		{
			return GetFloat(StringToHash(name));
		}

		public float GetFloat(int id)
		{
			return m_parameters.TryGetValue(id, out object value) && value is float f ? f : 0f;
		}

		public void SetTrigger(string name)
		{
			SetTrigger(StringToHash(name));
		}

		/// <summary>
		/// The trigger stays set until ResetTrigger is called, since no transition here consumes it
		/// the way Unity's transitions do.
		/// </summary>
		public void SetTrigger(int id)
		{
			m_parameters[id] = true;
			m_ended = false;
		}

		void OnEnable()
		{
			m_ended = false;
		}

		void Update()
		{
			if (m_ended)
			{
				return;
			}
			m_ended = true;
			foreach (StateMachineBehaviour b in m_behaviours)
			{
				b.OnStateEnter(this, GetCurrentAnimatorStateInfo(0), 0);
			}
		}

		public void ResetTrigger(string name)
		{
			ResetTrigger(StringToHash(name));
		}

		public void ResetTrigger(int id)
		{
			m_parameters[id] = false;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		/// <summary>
		/// The layer and normalizedTime arguments are ignored; Unity starts the state at that time
		/// on that layer.
		/// </summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			m_state = stateNameHash;
			m_ended = false;
		}

		/// <summary>
		/// The layer index is ignored, so every layer reports the same state.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo(m_state);
		}

		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			return m_behaviours.OfType<T>().FirstOrDefault();
		}

		public void Rebind()
		{
			m_state = s_endState;
		}

		/// <summary>
		/// Empty: Unity steps the state machine by deltaTime here, but this stub neither advances
		/// time nor enters behaviours.
		/// </summary>
		public void Update(float deltaTime)
		{
		}
	}

	public struct AnimatorStateInfo
	{
		readonly int m_hash;

		internal AnimatorStateInfo(int hash)
		{
			m_hash = hash;
		}

		public int shortNameHash
		{
			get { return m_hash; }
		}

		public int fullPathHash
		{
			get { return m_hash; }
		}

		public float normalizedTime
		{
			get { return 1f; }
		}

		/// <summary>
		/// Always 0 here, while Unity gives the state's length in seconds.
		/// </summary>
		public float length
		{
			get { return 0f; }
		}

		public bool IsName(string name)
		{
			return Animator.StringToHash(name) == m_hash;
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash)
		{
		}
	}

	public class Animation : Behaviour
	{
		public bool isPlaying
		{
			get { return false; }
		}

		public bool Play()
		{
			return false;
		}
	}

	// Not a Unity type: the CRC-32 that Animator.StringToHash uses, and the PNG chunks' checksum.
	internal static class Crc32
	{
		static readonly uint[] s_table = MakeTable();

		static uint[] MakeTable()
		{
			var table = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				table[n] = c;
			}
			return table;
		}

		internal static uint Compute(byte[] data, int offset = 0, int count = -1)
		{
			uint crc = 0xFFFFFFFFu;
			int end = count < 0 ? data.Length : offset + count;
			for (int i = offset; i < end; i++)
			{
				crc = s_table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
			}
			return crc ^ 0xFFFFFFFFu;
		}
	}
}
