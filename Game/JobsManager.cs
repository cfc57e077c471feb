using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class JobsManager
{
	/// <summary>
	/// QueueEntry is used internally in JobsManager events queue.
	/// </summary>
	public class JobQueueEntry
	{
		/// <summary>
		/// Job to execute.
		/// </summary>
		public Job Job { get; set; }

		/// <summary>
		/// Result from previous job in the chain execution.
		/// </summary>
		public object ResultFromPrevJob { get; set; }
	}

	/// <remarks>
	/// Job manager keeps internal queues for jobs with different priorities.
	/// In one cycle of execution of Update or FixedUpdate we want to run all events in each priority queue. To give chance for processing high priority events as votes, we need to check from time to time which one we didn't executed yet, and state our queues processing at this point
	/// </remarks>
	private System.Threading.Thread m_criticalThread = null;
	private System.Threading.ManualResetEvent m_threadExitEvent = new System.Threading.ManualResetEvent(false);
	private List<System.Threading.Thread> m_threads = new List<System.Threading.Thread>();
	private List<System.Threading.AutoResetEvent> m_threadProcessJobEvents = new List<System.Threading.AutoResetEvent>();
	private System.Threading.AutoResetEvent m_criticalThreadProcessJobEvent = new System.Threading.AutoResetEvent(false);
	private List<JobsSequence> m_jobsSequencesQueue = new List<JobsSequence>();
	private CircularArray[,] m_jobs = new CircularArray[(int) JobQueueType.Thread + 1,(int) JobPriority.Low + 1];

	/// Once we notice that we used too much milis in one queue we're assuming we're fast enaugh, and bailing
	private int m_maxMilisPerQueue = 5;
	public int MaxMilisPerQueue
	{
		get	{ return m_maxMilisPerQueue; }
		set	{ m_maxMilisPerQueue = value; }
	}


	/// We want to prevent lock of jobs kept in queue forever so we're also checking total amount of jobs to process and if there're too many of them we'll process all of them even if it'll use more time
	private int m_maxJobsPerQueue = 10000;
	public int MaxJobsPerQueue
	{
		get	{ return m_maxJobsPerQueue; }
		set	{ m_maxJobsPerQueue = value; }
	}

	/// <summary>
	/// Creates empty queues for every queue type and priority.
	/// </summary>
	public JobsManager()
	{
		for (int queueType = 0; queueType < m_jobs.GetLength(0); queueType++)
		{
			for (int priority = 0; priority < m_jobs.GetLength(1); priority++)
			{
				m_jobs[queueType, priority] = new CircularArray();
			}
		}
	}


	/// <summary>
	/// Returns current time in miliseconds - we execute at least one event, and stop once we reach time limit.
	/// </summary>
	private static int GetMiliseconds()
	{
		return (int)(Time.realtimeSinceStartup * 1000);
	}

  /// <summary>
	/// Creates and starts worker threads.
	/// </summary>
	/// <param name="threadsCount">Number of worker threads to create.</param>
	public void Start(int threadsCount)
	{
		m_threadExitEvent.Reset();
		m_criticalThreadProcessJobEvent.Reset();

    for (int i = 0; i < threadsCount; i++)
    {
      m_threadProcessJobEvents.Add(new AutoResetEvent(false));
    }

		for(int i = 0; i < threadsCount; ++i)
		{
		  Thread thread = new Thread(ThreadProc);
		  thread.Name = i.ToString();
			thread.Start();

			m_threads.Add(thread);
		}

		m_criticalThread = new Thread(ThreadProc_CriticalPriority);
		m_criticalThread.Start();
	}

	/// <summary>
	/// Signals threads to exit and waits for them to do it.
	/// </summary>
	public void Stop()
	{
	  m_threadExitEvent.Set();
    m_criticalThreadProcessJobEvent.Set();
		WakeUpThreads();

    for(int i = 0; i < m_threads.Count; ++i)
    {
      m_threads[i].Join();
      m_threads[i] = null;
    }
    m_threads.Clear();

		m_criticalThread.Join();
		m_criticalThread = null;

    // clean queues
    for (int priority = (int)JobPriority.Critical; priority <= (int)JobPriority.Low; priority++)
    {
      for (int queueType = (int)JobQueueType.MainThread_Update; queueType <= (int)JobQueueType.Thread; queueType++)
      {
        m_jobs[queueType, priority].Clear();
      }
    }
    m_jobsSequencesQueue.Clear();
	}

	/// <summary>
	/// Simple version of starting a job with default (= null) parameter
	/// </summary>
	/// <param name="job">Job to execute</param>
	public void AddJob(Job job)
	{
		AddJob(job, null);
	}

	/// <summary>
	/// Starts job with a parameter.
	/// </summary>
	/// <param name="job">Job to execute..</param>
	public void AddJob(Job job, object jobParameter)
	{
		JobsSequence jobsSequence = new JobsSequence { FirstJobParameter = jobParameter };
		jobsSequence.AddJob(job);

		AddJobsSequence(jobsSequence);
	}

  /// <summary>
  /// Adds jobsSequence to internel queue and tries to run first job from sequence.
  /// </summary>
  /// <param name="jobsSequence">Sequence of jobs that will be executed in order.</param>
  public void AddJobsSequence(JobsSequence jobsSequence)
  {
    lock (m_jobsSequencesQueue)
    {
      jobsSequence.JobState = JobState.Pending;

      m_jobsSequencesQueue.Add(jobsSequence);

      jobsSequence.JobState = JobState.Executing;
      // Starting first job from queue...
      QueueNextJob(jobsSequence, jobsSequence.FirstJobParameter);
    }
  }

  /// <summary>
	/// Function adds job to event queue.
	/// </summary>
	/// <param name="job">Job description.</param>
	private void PushJob(CircularArray queue, Job job, object resultFromPrevJob)
	{
		lock (queue)
		{
			queue.PushBack(new JobQueueEntry {Job = job, ResultFromPrevJob = resultFromPrevJob});

			job.JobState = JobState.Pending;

			// wakeup only thread-based jobs
			if (job.JobQueueType == JobQueueType.Thread)
			{
			  if (job.JobPriority == JobPriority.Critical)
			  {
          m_criticalThreadProcessJobEvent.Set();
			  }
        else
        {
          WakeUpThreads();
        }
			}
		}
	}

	/// <summary>
	/// Removes and returns JobDesc from front of the event queue.
	/// </summary>
	private JobQueueEntry PopJob(CircularArray queue)
	{
	  lock (queue)
	  {
	    return (queue.Count > 0) ? queue.PopFront() : null;
	  }
	}

  /// <summary>
  /// Wake up threads to  process events
  /// </summary>
  private void WakeUpThreads()
  {
    for(int i = 0; i < m_threadProcessJobEvents.Count; ++i)
    {
      m_threadProcessJobEvents[i].Set();
    }
  }

  /// <summary>
	/// Executes jobs from update/fixedUpdate jobs queue. In each frame we're executing only limited number of jobs - we're checking time used to do it.
	/// </summary>
	public void Update()
	{
		int startTime = JobsManager.GetMiliseconds();
		for (int queueIndex = (int) JobPriority.Critical; queueIndex <= (int) JobPriority.Low; queueIndex++)
		{
			ExecuteJobsQueue(m_jobs[(int) JobQueueType.MainThread_Update,queueIndex]);

			int usedMilis = JobsManager.GetMiliseconds() - startTime;
			if (usedMilis > MaxMilisPerQueue)
			{
				if (m_jobs[(int)JobQueueType.MainThread_Update, queueIndex].Count < m_maxJobsPerQueue)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Executes jobs from fixedUpdate jobs queue. In each frame we're executing only limited number of jobs - we're checking time used to do it.
	/// </summary>
	public void FixedUpdate()
	{
		int startTime = JobsManager.GetMiliseconds();
		for (int queueIndex = (int) JobPriority.Critical; queueIndex <= (int) JobPriority.Low; queueIndex++)
		{
			ExecuteJobsQueue(m_jobs[(int) JobQueueType.MainThread_FixedUpdate,queueIndex]);

			int usedMilis = JobsManager.GetMiliseconds() - startTime;
			if (usedMilis > MaxMilisPerQueue)
			{
				if (m_jobs[(int)JobQueueType.MainThread_FixedUpdate, queueIndex].Count < m_maxJobsPerQueue)
				{
					break;
				}
			}
		}
	}


	/// <summary>
	/// Thread executes jobs from thread queue - we're managing priority by checking number of event in in each queue.
	/// Thread waits for signal when there's something to do, so we're not waiting in a loop.
	/// </summary>
	private void ThreadProc()
	{
	  while (!m_threadExitEvent.WaitOne(0))
    {
      WaitHandle.WaitAny(m_threadProcessJobEvents.ToArray());
      for (int queueIndex = (int) JobPriority.High; queueIndex <= (int) JobPriority.Low; queueIndex++)
      {
        CircularArray threadQueue = m_jobs[(int) JobQueueType.Thread, queueIndex];
        while (HasJobs(threadQueue))
        {
          ExecuteJobsQueue(threadQueue);
        }
      }

      Thread.Sleep(0);
		}
	}
	private void ThreadProc_CriticalPriority()
	{
	  while (!m_threadExitEvent.WaitOne(0))
    {
      m_criticalThreadProcessJobEvent.WaitOne();

      CircularArray criticalQueue = m_jobs[(int) JobQueueType.Thread, (int) JobPriority.Critical];
      while (HasJobs(criticalQueue))
      {
        ExecuteJobsQueue(criticalQueue);
      }

      Thread.Sleep(0);
		}
	}

  private bool HasJobs(CircularArray queue)
  {
    lock (queue)
    {
      return queue.Count > 0;
    }
  }

  private void ExecuteJobsQueue(CircularArray queue)
  {
    JobQueueEntry queueEntry = PopJob(queue);
    if (queueEntry == null)
    {
      return;
    }

    object result = ExecuteJob(queueEntry.Job, queueEntry.ResultFromPrevJob);

    QueueNextJob(queueEntry.Job.JobsSequence, result);
  }

	/// <summary>
	/// Executes job.
	/// </summary>
	/// <param name="job">Job description.</param>
	private object ExecuteJob(Job job, object resultFromPrevJob)
	{
		job.JobState = JobState.Executing;
		object result = job.Execute(resultFromPrevJob);
		job.JobState = JobState.Finished;

		return result;
	}

	/// <summary>
	/// Marks sequence as finished and removes it from internal job sequences queue.
	/// </summary>
	/// <param name="jobsSequence">Job sequence to remove.</param>
	private void RemoveJobsSequence(JobsSequence jobsSequence)
	{
	  lock (m_jobsSequencesQueue)
	  {
	    m_jobsSequencesQueue.Remove(jobsSequence);
	    jobsSequence.JobState = JobState.Finished;
	  }
	}

	/// <summary>
	/// Extracts next job from jobs sequences and pushes it to correct queue or removes jobs sequence if there are no more jobs to add.
	/// </summary>
	/// <param name="jobsSequence">Jobs sequence to process.</param>
	/// <param name="resultFromPrevJob">Result from finished job or FirstJobParameter if it's first job in sequence for this object</param>
	private void QueueNextJob(JobsSequence jobsSequence, object resultFromPrevJob)
	{
		Job nextJob = jobsSequence.GetJobAndMoveToNext();

		if (nextJob == null)
		{
			RemoveJobsSequence(jobsSequence);
			return;
		}

		PushJob(m_jobs[(int)nextJob.JobQueueType, (int) nextJob.JobPriority], nextJob, resultFromPrevJob);
	}
}
