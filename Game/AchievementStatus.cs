/*
 * The states an achievement's progress value can be in besides a count in progress: not started,
 * completed (reward not collected yet) and collected, with the values Achievements keeps them as.
 */
using SOLNOZO.Model;

public enum AchievementStatus
{
	COLLECTED = Achievements.ACHIEVEMENT_COLLECTED,
	COMPLETED = Achievements.ACHIEVEMENT_COMPLETED,
	NOT_STARTED = Achievements.ACHIEVEMENT_LOCKED
}
