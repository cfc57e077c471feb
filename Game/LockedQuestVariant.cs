/*
 * A quest-page variant with no members of its own, so any behaviour comes from GuildQuestVariant.
 */
using UnityEngine;

internal class LockedQuestVariant : GuildQuestVariant
{
}
