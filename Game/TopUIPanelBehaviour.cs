/*
 * Exposes the mobile resource panel through the read-only ResourcePanel property, which is
 * assigned once in Awake.
 */
using UnityEngine;
using SOLNOZO.Model;
using SOLNOZO;

public class TopUIPanelBehaviour : MonoBehaviour
{
#region Public accessors

    public UnityEngine.GameObject mobileResourcePanel;

    public UnityEngine.GameObject ResourcePanel {get; private set;}

#endregion

    void Awake()
    {
        ResourcePanel = mobileResourcePanel;
    }
}
