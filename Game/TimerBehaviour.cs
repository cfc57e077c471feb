/*
 * Counts down to a millisecond timestamp. Each frame after Init it shows the remaining whole
 * seconds; once the game clock passes the timestamp it shows "-", stops, and runs the callback
 * once.
 */
using System;
using UnityEngine;
using SOLNOZO.Model;

public class TimerBehaviour : MonoBehaviour
{
    [SerializeField]
    SpriteText m_text;

    bool m_init;
    long m_timestamp;
    Action m_action;


    public void Init(long timestamp, Action callback)
    {
        // Without an assigned text, the SpriteText on this object is used.
        if (m_text == null)
        {
            m_text = gameObject.GetComponent<SpriteText>();
        }

        m_timestamp = timestamp;
        m_action = callback;
        m_init = true;
    }

    void Update()
    {
        if (m_init)
        {
            long currTime = GameManager.GetTimeNowInMiliseconds();

            if (currTime > m_timestamp)
            {
                m_init = false;
                m_text.Text = "-";

                if (m_action != null)
                    m_action();
            }
            else
            {
                // Integer division truncates, so 2,999 ms left shows as 2 seconds.
                m_text.Text = WorldStats.ConvertSecondsToString((int)((m_timestamp - currTime) / 1000L));
            }
        }
    }
}
