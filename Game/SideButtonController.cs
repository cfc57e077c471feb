/*
 * Shows a countdown on a side button and asks the edit UI manager to refresh the activities once
 * the end time passes.
 */
using UnityEngine;

public class SideButtonController : MonoBehaviour
{
    public SpriteText TimeLeft;
    public SpriteText Name;

    protected string _buttonName;
    private long _endTimeMillis;
    private string _timeFormat = "$value";

    public void Init(long endTimeMillis, string timeFormat = "$value")
    {
        _endTimeMillis = endTimeMillis;
        _timeFormat = timeFormat;
        if(Name != null && _buttonName != null)
        {
            Name.SetText(_buttonName);
        }
    }

    public void Update()
    {
        // Whole seconds left, truncated; e.g. 4500 ms gives 4. Every frame at or below 0 calls
        // DisplayActivities again.
        int timeLeft = (int) ((_endTimeMillis - GameManager.GetTimeNowInMiliseconds()) / 1000);
        if(timeLeft <= 0)
        {
            ImportantGameObjectHolder.editUIManager.DisplayActivities();
            return;
        }
        if(TimeLeft != null)
        {
            // The converted time replaces the $value token in the format.
            TimeLeft.SetText(_timeFormat, "$value", SOLNOZO.Model.WorldStats.ConvertSecondsToString(timeLeft));
        }
    }
}
