/*
 * Maps an artifact special type to a behaviour object whose Execute coroutine Activate starts
 * through the map manager; only EngineersBox overrides it, reinitialising trap visuals, while
 * other types get the base that yields nothing.
 */
using System.Collections;
using System.Collections.Generic;

public class SpecialArtifactBehaviour
{

  public static SpecialArtifactBehaviour FromType(SOLNOZO.Model.ArtifactSpecialStats.Type type)
  {
    if (type == SOLNOZO.Model.ArtifactSpecialStats.Type.EngineersBox)
    {
      return new EngineersBox();
    }
    return new SpecialArtifactBehaviour();
  }

  private SOLNOZO.Model.ArtifactSpecialStats.Type m_type;
  /// <summary>
  /// Set by OnRequestComplete; WaitForRequestToComplete loops a frame at a time until it is
  /// non-null.
  /// </summary>
  private SpecialArtifactRequest m_request;

  public void Activate(SOLNOZO.Model.ArtifactSpecialStats.Type type, EditMapManager mapManager)
  {
    m_type = type;

    mapManager.StartSecureCoroutine(this.Execute(mapManager));

  }

  public virtual IEnumerator Execute(EditMapManager mapManager)
  {
    yield break;
  }

  public void OnRequestComplete(SpecialArtifactRequest req)
  {
    m_request = req;
  }

  IEnumerator WaitForRequestToComplete()
  {
    while (m_request == null)
    {
      yield return null;
    }
  }

  class EngineersBox : SpecialArtifactBehaviour
  {
    public override IEnumerator Execute(EditMapManager mapManager)
    {
      mapManager.ReinitVisualsAllTraps();
      yield return null;
    }
  }
}
