/*
 * Provides a virtual, empty Load receiving a guild and quest progress.
 */
using SOLNOZO.Model;
using UnityEngine;

internal class GuildQuestVariant : MonoBehaviour
{
    public virtual void Load(Guild guild, GuildQuestProgress progress) { }
}
