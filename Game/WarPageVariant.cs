/*
 * Base for war page variants: Load does nothing unless it is overridden.
 */
using SOLNOZO.Model;
using UnityEngine;

public abstract class WarPageVariant : MonoBehaviour
{
    public virtual void Load(Guild guild)
    {
    }

    public abstract void OnWarDetails();

    public abstract void OnWarParticipations();
}
