/*
 * Runs a coroutine by stepping it inside a wrapper coroutine. An exception thrown by MoveNext is
 * reported through GameManager and the optional handler, and then only that coroutine ends. The
 * returned Coroutine can be yielded on, so callers can wait for it to finish.
 */
using UnityEngine;
using System.Collections;

public static class MonoBehaviorExt
{
    public static Coroutine StartSecureCoroutine(this MonoBehaviour obj, IEnumerator coroutine, System.Action customErrorHandler = null)
    {
        return obj.StartCoroutine(InternalRoutine(coroutine, customErrorHandler));
    }
			
	private static IEnumerator InternalRoutine(IEnumerator coroutine, System.Action customErrorHandler)
	{
		bool finished = false;
		while(true)
		{
			try
		    {
				// finished is set before MoveNext, so it stays true both when the routine ends and
				// when it throws. Either way, the wrapper stops.
				finished = true;
			    if(coroutine.MoveNext())
			    {
					finished = false;
			    }
			}
			catch(System.Exception e)
			{
				GameManager.Instance.SendExceptionLog(e, "Crash in coroutine");
				if(customErrorHandler != null)
				{
					customErrorHandler();
				}
			}
			if(finished)
			{
				yield break;
			}
			// Passing the inner Current through keeps its yield instructions, such as
			// WaitForSeconds or a nested Coroutine, working.
			yield return coroutine.Current;
		}
	}
}
