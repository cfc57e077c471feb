/*
 * Rotates through a set of side activity buttons inside Container, showing one at a time and
 * switching every SwitchSeconds with a flip. The flip squashes the container's x scale to zero,
 * swaps the visible button, then grows it back. SetActivitiesToRotate supplies which buttons may
 * show and starts or restarts the AnimateAndWait loop, which picks the next enabled button through
 * GetNextButton and launches AnimateChange. Each loop keeps running only while _animation still
 * refers to it. While the quest button is shown and the info cloud flag is set, rotation pauses
 * and the cloud is shown again instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RotateActivities : MonoBehaviour
{
    private enum AnimationState
    {
        None,
        Turn,
        Back
    }

    /// <summary>
    /// Seconds between rotation steps, and also the interval at which the quest cloud is shown
    /// again.
    /// </summary>
    public float SwitchSeconds = 5.0f;
    
    public GameObject Container;
    /// <summary>
    /// Scale units per second of the flip; at 2, each half of the flip takes about 0.5 s, so a full
    /// switch takes about 1 s.
    /// </summary>
    [SerializeField]
    private float m_timeMultiplayer = 2.0f;
    /// <summary>
    /// Enabled flag per button; GetNextButton indexes it by casting ints, so its keys must be the
    /// enum values 0 to Count-1.
    /// </summary>
    private Dictionary<EditUIManager.SideActivityButton, bool> _activities;
    /// <summary>
    /// Button currently shown; null until the first switch.
    /// </summary>
    private EditUIManager.SideActivityButton? _current;
    /// <summary>
    /// Token of the running rotation loop; replacing it ends the older loop when that loop next
    /// wakes up.
    /// </summary>
    private IEnumerator _animation;
    private bool _showInfoCloud;
    
    public void SetActivitiesToRotate(Dictionary<EditUIManager.SideActivityButton, bool> activities)
    {
        _activities = activities;
        // The shown button was disabled, so the loop is restarted at once to move away from it.
        if(_current != null && !activities[_current.Value])
        {
            if (null != _animation)
            {
                StopCoroutine("AnimateAndWait");
                _animation = null;
            }
            _animation = AnimateAndWait();
            this.StartSecureCoroutine(_animation);
        }
        // If nothing is shown yet and None is enabled, flip straight to None without a loop;
        // otherwise a loop starts only if none is running and None is disabled.
        if(_current == null && activities[EditUIManager.SideActivityButton.None])
        {
            this.StartSecureCoroutine(AnimateChange(EditUIManager.SideActivityButton.None));
        }
        else if(_animation == null && !activities[EditUIManager.SideActivityButton.None])
        {
            _animation = AnimateAndWait();
            this.StartSecureCoroutine(_animation);
        }
    }

    private EditUIManager.SideActivityButton GetNextButton()
    {
        EditUIManager.SideActivityButton nextButton = EditUIManager.SideActivityButton.None;
        int i = (int) ((_current == null) ? EditUIManager.SideActivityButton.None : _current.Value);
        nextButton = _current == null ? EditUIManager.SideActivityButton.None : _current.Value;
        int start = i;
        // Walks forward from the current value with wrap-around, skipping the current value
        // itself; e.g. Count 4 and current 2 test 3, 0, 1. If none of them is enabled, the current
        // value (or None) is returned unchanged.
        i = (i + 1) % _activities.Count;
        while(start != i)
        {
            if(_activities[(EditUIManager.SideActivityButton)i])
            {
                nextButton = (EditUIManager.SideActivityButton)i;
                break;
            }
            i = (i + 1) % _activities.Count;
        }
        return nextButton;
    }

    private IEnumerator AnimateAndWait()
    {
        // Captures its own token; the loop exits once SetActivitiesToRotate stores a newer one.
        var anim = _animation;
        while (anim == _animation)
        {
            if (_current != null && _current.Value == EditUIManager.SideActivityButton.Quest && _showInfoCloud)
            {
                ImportantGameObjectHolder.editUIManager.QuestCloud.PopUp(GameManager.GetPlayerData().Diary);
                yield return new WaitForSeconds(SwitchSeconds);
                continue;
            }
            var next = GetNextButton();
            // Starts a flip only when the pick differs, so a single enabled button stays put.
            if((_current != null && _current.Value != next) || _current == null)
            {
                this.StartSecureCoroutine(AnimateChange(next));
            }
            yield return new WaitForSeconds(SwitchSeconds);
        }
    }

    private AnimationState _animating = AnimationState.None;
    /// <summary>
    /// Runs one flip per call; _animating is a single field shared by every running flip.
    /// </summary>
    private IEnumerator AnimateChange(EditUIManager.SideActivityButton _next)
    {
        if(Container == null)
        {
            yield break;
        }
        _animating = AnimationState.Turn;
        while (_animating != AnimationState.None)
        {
            var scale = Container.transform.localScale;
            if (_animating == AnimationState.Turn)
            {
                Container.transform.localScale = new Vector3(
                    scale.x - Time.deltaTime * m_timeMultiplayer, 
                    scale.y, scale.z);
                // The button swap happens at the midpoint while the container is edge-on, so the
                // change is hidden.
                if (Container.transform.localScale.x < 0f)
                {
                    _animating = AnimationState.Back;
                    SwitchActiveButton(_next);
                    Container.transform.localScale = new Vector3(0f, scale.y, scale.z);
                }
            }
            else if (_animating == AnimationState.Back)
            {
                Container.transform.localScale = new Vector3(scale.x + Time.deltaTime * m_timeMultiplayer, 
                    scale.y, scale.z);
                if (Container.transform.localScale.x > 1f)
                {
                    _animating = AnimationState.None;
                    Container.transform.localScale = new Vector3(1f, scale.y, scale.z);
                }
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Hides the previous button, shows the next and records it; does nothing if the edit UI
    /// manager is absent, and _current then stays unchanged.
    /// </summary>
    private void SwitchActiveButton(EditUIManager.SideActivityButton next)
    {
        if(ImportantGameObjectHolder.editUIManager == null)
        {
            return;
        }
        if(_current != null)
        {
            ImportantGameObjectHolder.editUIManager.GetSideActivityButton(_current.Value).SetActive(false);
        }
        ImportantGameObjectHolder.editUIManager.GetSideActivityButton(next).SetActive(true);
        _current = next;
    }

    /// <summary>
    /// Sets the flag that AnimateAndWait checks, so the quest cloud pops up every SwitchSeconds
    /// while the quest button is shown, until QuestInfoCloudClosed clears it.
    /// </summary>
    public void ShowQuestInfoCloud()
    {
        _showInfoCloud = true;
    }

    public void QuestInfoCloudClosed()
    {
        _showInfoCloud = false;
    }
}
