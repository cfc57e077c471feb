using System.Threading;

public class Job
{
	public Job()
	{
		JobPriority = JobPriority.Normal;
		JobQueueType = JobQueueType.MainThread_Update;
		JobState = JobState.None;
	}

	public Job(ExecuteDelegate executionDelegate)
	{
		JobPriority = JobPriority.Normal;
		JobQueueType = JobQueueType.MainThread_Update;
		JobState = JobState.None;

		m_executeDelegate = executionDelegate;
	}

	public delegate object ExecuteDelegate(object resultFromPrevJob);
	private Job.ExecuteDelegate m_executeDelegate = null;

	/// <summary>
	/// Gets or sets the job priority.
	/// </summary>
	/// <value>The job priority.</value>
	public JobPriority JobPriority { get; set; }

	/// <summary>
	/// Gets or sets the type of the job queue.
	/// </summary>
	/// <value>The type of the job queue.</value>
	public JobQueueType JobQueueType { get; set; }

	/// <summary>
	/// Gets or sets the job state.
	/// </summary>
	/// <value>The job state.</value>
	public JobState JobState { get; set; }

	/// <summary>
	/// Gets or sets the result from Job execution.
	/// </summary>
	/// <value>The result.</value>
	public object Result { get; set; }

	/// <summary>
	/// Gets or sets the JobsSequence in which this job is executed.
	/// </summary>
	public JobsSequence JobsSequence { get; set; }

	/// <summary>
	/// Gets a value indicating whether this instance is finished.
	/// </summary>
	/// <value>Job is finished only if executed function finished execution.</value>
	public bool IsFinished
	{
		get {return JobState == JobState.Finished;}
	}

	public bool IsJoinable
	{
	  get {return JobQueueType == JobQueueType.Thread;}
	}

	/// <summary>
	/// Executes delegate.
	/// </summary>
	/// <returns>Result from executeDelegate.</returns>
	public object Execute(object resultFromPrevJob)
	{
	  if (m_executeDelegate != null)
	  {
	    Result = m_executeDelegate(resultFromPrevJob);
	  }
		return Result;
	}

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
