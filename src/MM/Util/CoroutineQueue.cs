using System.Collections;
using System.Collections.Generic;

namespace MM.Util
{
	/// <summary>
	/// Jobs run one after another in queue order; a job can be put at the front to run next.
	/// </summary>
	public class CoroutineQueue
	{
		readonly LinkedList<IEnumerator> m_jobs = new LinkedList<IEnumerator>();

		public void AddFirst(IEnumerator job)
		{
			m_jobs.AddFirst(job);
		}

		public void AddLast(IEnumerator job)
		{
			m_jobs.AddLast(job);
		}

		/// <summary>
		/// Runs the queued jobs, and any queued while they run, until the queue is empty.
		/// </summary>
		public IEnumerator ProcessQueue()
		{
			while (m_jobs.Count > 0)
			{
				IEnumerator job = m_jobs.First.Value;
				m_jobs.RemoveFirst();
				yield return job;
			}
		}

		/// <summary>
		/// Keeps running jobs as they are queued until Stop is set, then finishes the ones left.
		/// </summary>
		public class ProcessQueueUntil : IEnumerator
		{
			readonly IEnumerator m_routine;

			public bool Stop;

			public ProcessQueueUntil(CoroutineQueue queue)
			{
				m_routine = Run(queue);
			}

			public object Current
			{
				get { return m_routine.Current; }
			}

			public bool MoveNext()
			{
				return m_routine.MoveNext();
			}

			public void Reset()
			{
			}

			IEnumerator Run(CoroutineQueue queue)
			{
				while (!Stop || queue.m_jobs.Count > 0)
				{
					if (queue.m_jobs.Count > 0)
					{
						yield return queue.ProcessQueue();
					}
					else
					{
						yield return null;
					}
				}
			}
		}
	}
}
