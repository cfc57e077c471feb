using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// JobsSequence gives a posibility to link sequence of zero or more jobs into one object. Sequence can be stared at once by calling JobManager AddJobsSequence() method.
/// </summary>
public class JobsSequence
{
	public JobsSequence()
	{
		JobState = JobState.None;
	}

  public JobsSequence(object firstJobParameter)
  {
    JobState = JobState.None;
    FirstJobParameter = firstJobParameter;
  }

	/// <summary>
	/// Gets or sets the job sequence state.
	/// </summary>
	/// <value>The state.</value>
	public JobState JobState { get; set; }

	/// <summary>
	/// Gets a value indicating whether this instance is finished.
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance this instance is finished; otherwise, <c>false</c>.
	/// </returns>
	public bool IsFinished
	{
		get { return JobState == JobState.Finished; }
	}

  /// <summary>
  /// Gets or sets the first job parameter.
  /// </summary>
  public object FirstJobParameter { get; set; }

  /// <summary>
	/// Internal list of jobs that belong to this sequence.
	/// </summary>
	private List<Job> m_jobs = new List<Job>();

	/// <summary>
	/// Index in the returned from this class job list.
	/// </summary>
	private int m_nextJobIndex;

	/// <summary>
	/// Gets a value indicating whether this instance is joinable.
	/// </summary>
	public bool IsJoinable
	{
	  get
		{
			for (int i = 0; i < m_jobs.Count; i++)
			{
				if (!m_jobs[i].IsJoinable)
				{
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Addss a new job to sequence.
	/// </summary>
	/// <param name="job">Job to add.</param>
	public void AddJob(Job job)
	{
		if (job == null || job.JobsSequence != null)
		{
			return;
		}

		m_jobs.Add(job);
		job.JobsSequence = this;
	}


	/// <summary>
	/// Returns the job at index or null if there is no such job.
	/// </summary>
	/// <param name="index">Index of job.</param>
	/// <returns>Job at index or null if there is no such job</returns>
	public Job GetJob(int index)
	{
		if (index < m_jobs.Count)
		{
			return m_jobs[index];
		}

		return null;
	}

	/// <summary>
	/// Returns the job at current index stored in class and move index to next one.
	/// </summary>
	/// <returns>Current job in sequence</returns>
	public Job GetJobAndMoveToNext()
	{
		if (m_nextJobIndex >= m_jobs.Count - 1)
		{
			JobState = JobState.Finished;
		}

		int jobIndex = m_nextJobIndex++;

		return GetJob(jobIndex);
	}

	/// <summary>
	/// Wait for all jobs in sequence to be finished.
	/// </summary>
	public void Join()
	{
		if (!IsJoinable)
		{
			return;
		}

		while (!IsFinished)
		{
			Thread.Sleep(0);
		}
	}
}
