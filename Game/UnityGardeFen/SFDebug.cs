/*
 * Log output of the SF helpers.
 */
namespace UnityGardeFen
{
    static class SFDebug
    {
        public static void LogWarning(string message)
        {
            Debug.LogWarning(message);
        }
    }
}
