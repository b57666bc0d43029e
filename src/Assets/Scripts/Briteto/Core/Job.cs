using System;
using System.Collections;
using System.Collections.Generic;

namespace Briteto
{
	/// <summary>
	/// A piece of loading work, done when its condition says so.
	/// </summary>
	public class Job
	{
		private readonly Func<bool> isDone;

		public Job(Func<bool> isDone)
		{
			this.isDone = isDone;
		}

		public bool IsDone
		{
			get { return isDone == null || isDone(); }
		}

		/// <summary>
		/// Coroutine that waits until every job is done, jobs added to the list meanwhile included.
		/// </summary>
		public static IEnumerator WaitForJobs(List<Job> jobs)
		{
			while (!jobs.TrueForAll(job => job.IsDone))
			{
				yield return null;
			}
		}
	}
}
