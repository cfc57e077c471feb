/*
 * Tab page with no content of its own: Empty always returns true.
 */
using UnityEngine;

public class ExpeditionPage : Page
{
    #region Page interface
    public override bool Empty { get { return true; } }
    #endregion
}
