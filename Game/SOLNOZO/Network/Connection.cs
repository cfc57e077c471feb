/*
 * Declares callback delegates for training-chapter progress, download completion and ident
 * requests, plus IProtocol, a request with a coroutine sender, a done check and a string response.
 */
using System.Collections;
using System.Collections.Generic;
using Hashtable = System.Collections.Hashtable;

namespace SOLNOZO.Model
{
    public delegate void OnTrainingChapterProgress(Chapter c);
}

namespace SOLNOZO.Network
{
    public interface IProtocol
    {
        IEnumerator SendRequest();

        bool IsDone();

        string GetStringResponse();
    }

    public delegate void OnDownloadCompleteHandler(IProtocol req);
}

public delegate void OnIdentRequestCompleteHandler(IdentRequest req);
