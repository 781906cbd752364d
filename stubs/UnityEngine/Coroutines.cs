// Stand-in for Unity's coroutine types (Unity engine): YieldInstruction, Coroutine, WaitForSeconds(Realtime),
// WaitUntil, WaitWhile, WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction and AsyncOperation, run by Engine's frame loop.
using System;
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_routine;
		internal string m_methodName;
		internal bool m_done;
		readonly Coroutine m_parent;
		Coroutine m_child;
		object m_wait;
		float m_waitUntil;
		int m_stepFrame;
		bool m_stepping;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, Coroutine parent, bool start)
		{
			m_owner = owner;
			m_routine = routine;
			m_parent = parent;
			Engine.s_coroutines.Add(this);
			if (start)
			{
				Step();
			}
		}

		internal void Stop()
		{
			if (m_done)
			{
				return;
			}
			m_done = true;
			m_child?.Stop();
			m_owner?.CoroutineEnded(this);
		}

		internal bool EndOfFrameWait
		{
			get { return m_wait is WaitForEndOfFrame; }
		}

		internal bool Ready(bool endOfFrame)
		{
			if (m_done || m_child != null)
			{
				return false;
			}
			if (endOfFrame)
			{
				return m_wait is WaitForEndOfFrame;
			}
			switch (m_wait)
			{
				case WaitForEndOfFrame _:
					return false;
				case WaitForSeconds _:
					return Time.time >= m_waitUntil;
				case Coroutine other:
					return other.m_done;
				case AsyncOperation op:
					return op.isDone;
				default:
					return Time.frameCount > m_stepFrame;
			}
		}

		internal void Step()
		{
			m_stepping = true;
			try
			{
				StepLoop();
			}
			finally
			{
				m_stepping = false;
			}
		}

		void StepLoop()
		{
			while (!m_done)
			{
				bool more;
				try
				{
					more = m_routine.MoveNext();
				}
				catch (Exception e)
				{
					Engine.ReportException(e);
					Finish(failed: true);
					return;
				}
				if (!more)
				{
					Finish(failed: false);
					return;
				}
				m_stepFrame = Time.frameCount;
				m_wait = m_routine.Current;
				switch (m_wait)
				{
					case WaitForSeconds w:
						m_waitUntil = Time.time + w.m_Seconds;
						return;
					case Coroutine other:
						if (other.m_done)
						{
							continue;
						}
						return;
					case IEnumerator nested:
						m_wait = null;
						m_child = new Coroutine(m_owner, nested, this, start: false);
						m_owner?.AdoptCoroutine(m_child);
						m_child.Step();
						if (m_child != null)
						{
							return;
						}
						if (m_done)
						{
							return;
						}
						continue;
					default:
						return;
				}
			}
		}

		void Finish(bool failed)
		{
			m_done = true;
			m_owner?.CoroutineEnded(this);
			if (m_parent != null && m_parent.m_child == this)
			{
				m_parent.m_child = null;
				if (failed)
				{
					m_parent.Finish(true);
				}
				else if (!m_parent.m_stepping)
				{
					m_parent.Step();
				}
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// This stub has no fixed step of its own: a yielded WaitForFixedUpdate falls to the one-frame
	/// default wait and resumes after Update on the next frame, unlike Unity, which resumes it
	/// after the fixed update.
	/// </summary>
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_until;

		public WaitForSecondsRealtime(float time)
		{
			m_until = Time.realtimeSinceStartup + time;
		}

		public override bool keepWaiting
		{
			get { return Time.realtimeSinceStartup < m_until; }
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;

		public WaitUntil(Func<bool> predicate)
		{
			m_predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !m_predicate(); }
		}
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;

		public WaitWhile(Func<bool> predicate)
		{
			m_predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return m_predicate(); }
		}
	}

	public partial class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;
		internal float m_progress;
		internal Action m_onActivate;

		public bool isDone
		{
			get { return m_isDone; }
		}

		public float progress
		{
			get { return m_isDone ? 1f : m_progress; }
		}

		public int priority { get; set; }

		public bool allowSceneActivation { get; set; } = true;

		public event Action<AsyncOperation> completed;

		internal void Complete()
		{
			if (m_isDone)
			{
				return;
			}
			m_isDone = true;
			m_progress = 1f;
			completed?.Invoke(this);
		}
	}
}
