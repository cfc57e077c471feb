/*
 * Runs dialogue scenes over the game: letterbox bars, a character sprite pinned to a bottom screen
 * corner or the bottom centre, and a text bubble. Each of these is shown and dismissed through
 * UIPanel transitions. ShowScene is the entry coroutine. It swaps the handler on the continue
 * button and brings in the bars for interactive scenes. It hides the current character or text
 * when they must change, then starts ShowCharacter and ShowText with fixed waits between them so
 * each transition can play. The blackoutShown, characterShown and textShown flags and the stored
 * position carry over between calls, so a follow-up line for the same character on the same side
 * only replaces the text. HideScene unwinds in reverse, and both entry points call the tutorial
 * engine's TransitionEnd when one exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Cutscene : MonoBehaviour
{

    public UIPanel BlackoutTop;
    public UIPanel BlackoutBottom;
    public UIPanel BottomPanel;
    public UIPanel TopPanel;
    public UIPanel Character;
    public UIPanel TextPanel;

    public PackedSprite Cloud;
    public PackedSprite Area;
    public SpriteText Text;

    public UIButton button;
    /// <summary>
    /// These flags record what the coroutines last asked for, not whether a transition has
    /// finished; ShowScene and HideScene read them to decide which pieces to dismiss before showing
    /// new ones.
    /// </summary>
    bool blackoutShown = false;
    bool characterShown = false;
    bool textShown = false;

    /// <summary>
    /// ShowCharacter and ShowText also accept 0 for the centre. This field is written only at the
    /// end of ShowScene, so during a call it still holds the previous scene's side.
    /// </summary>
    int position = 1; //-1 left, 1 right

    /// <summary>
    /// The continue button and the highlight area stay hidden until ShowScene or
    /// SetAreaSizePosition turns them on.
    /// </summary>
    void Start()
    {
        button.gameObject.SetActive(false);
        Area.gameObject.SetActive(false);
    }

    /// <summary>
    /// Acts only when the requested state differs from blackoutShown, so calling it twice with the
    /// same value does nothing. Showing hides the edit HUD, or the attack HUD if there is no edit
    /// UI, and waits 0.3 s before the bars come in. Hiding dismisses the bars and waits 0.2 s
    /// before restoring the edit HUD.
    /// </summary>
    public IEnumerator ShowBlackouts(bool show)
    {
        if (blackoutShown != show)
        {
            if (show)
            {
                if (ImportantGameObjectHolder.editUIManager != null)
                {
                    ImportantGameObjectHolder.editUIManager.HideHUD(false, true);
                }
                else if (ImportantGameObjectHolder.attackUIManager)
                {
                    ImportantGameObjectHolder.attackUIManager.HideHUD();
                }

                yield return new WaitForSeconds(0.3f);
                BlackoutTop.BringIn();
                BlackoutBottom.BringIn();
            }
            else
            {
                BlackoutTop.Dismiss();
                BlackoutBottom.Dismiss();
                yield return new WaitForSeconds(0.2f);
                if (ImportantGameObjectHolder.editUIManager)
                {
                    ImportantGameObjectHolder.editUIManager.DisplayHUD(true);
                }
            }
        }

        // The flag is written only after the waits above have elapsed.
        blackoutShown = show;
    }

    /// <summary>
    /// textureId is not read here; ShowScene plays the animation before starting this. The anchor
    /// is set first so that the converted screen corner lines up with the sprite's own matching
    /// corner, and the current z is kept. Any position other than -1, 0 or 1 leaves the placement
    /// unchanged but still brings the character in.
    /// </summary>
    IEnumerator ShowCharacter(int textureId, int position)
    {
        yield return new WaitForSeconds(0);
        if (position == -1)
        {
            Character.GetComponent<PackedSprite>().SetAnchor(SpriteRoot.ANCHOR_METHOD.BOTTOM_LEFT);
            Character.transform.position = Device.GetCamera(Device.Cameras.Gui).ScreenToWorldPoint(new Vector3(0, 0, Character.transform.position.z));
        }
        else if (position == 1)
        {
            Character.GetComponent<PackedSprite>().SetAnchor(SpriteRoot.ANCHOR_METHOD.BOTTOM_RIGHT);
            Character.transform.position = Device.GetCamera(Device.Cameras.Gui).ScreenToWorldPoint(new Vector3(Device.GetCamera(Device.Cameras.Gui).pixelWidth, 0, Character.transform.position.z));
        }
        else if (position == 0)
        {
            Character.GetComponent<PackedSprite>().SetAnchor(SpriteRoot.ANCHOR_METHOD.BOTTOM_CENTER);
            Character.transform.position = Device.GetCamera(Device.Cameras.Gui).ScreenToWorldPoint(new Vector3(Device.GetCamera(Device.Cameras.Gui).pixelWidth * 0.5f, 0, Character.transform.position.z));
        }
        Character.BringIn();
        characterShown = true;
    }

    IEnumerator HideCharacter()
    {
        yield return new WaitForSeconds(0);
        characterShown = false;
        Character.Dismiss();
    }

    /// <summary>
    /// When solo is true there is no character, so the bubble is placed against the screen through
    /// the tutorial camera. When solo is false it sits above the character: sideways by the
    /// character's scaled width (half of it for the centre), and up by its scaled height plus a
    /// quarter of the bubble's height. For example, with scale 1, a 200×300 character at -1 and a
    /// bubble 100 high, the bubble ends up (200, 325) from the character's anchor point.
    /// </summary>
    IEnumerator ShowText(string text, int position, bool solo)
    {
        yield return new WaitForSeconds(0);
        textShown = true;

        if (solo)
        {
            if (position == -1)
            {
                Vector3 offset = new Vector3(0, 0, 0);
                // The bubble is placed by its centre, so an offset of half its scaled size makes
                // its bottom-left corner meet the screen's bottom-left corner.
                offset.x = Cloud.width * Cloud.transform.lossyScale.x * 0.5f;
                offset.y = Cloud.height * Cloud.transform.lossyScale.y * 0.5f;
                TextPanel.transform.position = Device.GetCamera(Device.Cameras.Tutorial).ScreenToWorldPoint(new Vector3(0, 0, 0)) + offset + new Vector3(0, 0, Character.transform.position.z); ;
                Cloud.transform.eulerAngles = new Vector3(0, 0, 0);
            }
            else if (position == 1)
            {
                Vector3 offset = new Vector3(0, 0, 0);
                offset.x = Cloud.width * Cloud.transform.lossyScale.x * 0.5f;
                offset.y = Cloud.height * Cloud.transform.lossyScale.y * 0.5f;
                TextPanel.transform.position = Device.GetCamera(Device.Cameras.Tutorial).ScreenToWorldPoint(new Vector3(Device.GetCamera(Device.Cameras.Gui).pixelWidth, Device.GetCamera(Device.Cameras.Gui).pixelHeight, 0)) - offset + new Vector3(0, 0, Character.transform.position.z); ;
                // The 180° turn about y flips the bubble horizontally for the right-hand side; the
                // top-right case subtracts the half-size offset instead of adding it.
                Cloud.transform.eulerAngles = new Vector3(0, 180, 0);
            }
            else if (position == 0)
            {
                TextPanel.transform.position = Device.GetCamera(Device.Cameras.Tutorial).ScreenToWorldPoint(new Vector3(Device.GetCamera(Device.Cameras.Gui).pixelWidth * 0.5f, Device.GetCamera(Device.Cameras.Gui).pixelHeight * 0.5f, 0)) + new Vector3(0, 0, Character.transform.position.z); ;
                Cloud.transform.eulerAngles = new Vector3(0, 0, 0);
            }
        }
        else if (position == -1)
        {
            Vector3 offset = new Vector3(0, 0, 0);
            offset.x = Character.GetComponent<PackedSprite>().width * Character.transform.lossyScale.x;
            offset.y = Character.GetComponent<PackedSprite>().height * Character.transform.lossyScale.y + Cloud.height * Cloud.transform.lossyScale.x * 0.25f;
            TextPanel.transform.position = Character.transform.position + offset;
            Cloud.transform.eulerAngles = new Vector3(0, 0, 0);
        }
        else if (position == 1)
        {
            Vector3 offset = new Vector3(0, 0, 0);
            offset.x = -(Character.GetComponent<PackedSprite>().width * Character.transform.lossyScale.x);
            offset.y = Character.GetComponent<PackedSprite>().height * Character.transform.lossyScale.y + Cloud.height * Cloud.transform.lossyScale.x * 0.25f;
            TextPanel.transform.position = Character.transform.position + offset;
            Cloud.transform.eulerAngles = new Vector3(0, 180, 0);
        }
        else if (position == 0)
        {
            Vector3 offset = new Vector3(0, 0, 0);
            offset.x = Character.GetComponent<PackedSprite>().width * Character.transform.lossyScale.x * 0.5f;
            offset.y = Character.GetComponent<PackedSprite>().height * Character.transform.lossyScale.y + Cloud.height * Cloud.transform.lossyScale.x * 0.25f;
            TextPanel.transform.position = Character.transform.position + offset;
            Cloud.transform.eulerAngles = new Vector3(0, 0, 0);
        }
        Text.SetText(text, null, Device.IsMobile());
        TextPanel.BringIn();

        // The button starts blinking only after the bubble has had 0.2 s to begin its transition.
        yield return new WaitForSeconds(0.2f);
        MakeTheButtonBlink();
    }

    IEnumerator HideText()
    {
        yield return new WaitForSeconds(0);
        textShown = false;
        TextPanel.Dismiss();
    }

    /// <summary>
    /// The text panel's alpha drives the text, the button and the bubble. Below 0.5 they follow it
    /// exactly; otherwise they snap to full (the bubble to 0.9). For example, a panel alpha of 0.3
    /// gives 0.3 everywhere, and 0.7 gives 1, 1 and 0.9.
    /// </summary>
    void Update()
    {
        var col = TextPanel.GetComponent<PackedSprite>().color;

        Text.SetColor(new Color(1f, 0.9f, 0.33f, (col.a < 0.5f) ? col.a : 1f));
        button.SetColor(new Color(1f, 1f, 1f, (col.a < 0.5f) ? col.a : 1f));
        Cloud.SetColor(new Color(1f, 1f, 1f, (col.a < 0.5f) ? col.a : 0.9f));
        UpdateTransition();
    }

    /// <summary>
    /// While the area is active, BringIn is called again each time its panel is idle, so its
    /// transition repeats for as long as the area is shown.
    /// </summary>
    public void UpdateTransition()
    {
        if (Area.gameObject.activeInHierarchy)
            if (Area.GetComponent<UIPanel>().IsTransitioning == false)
                Area.GetComponent<UIPanel>().BringIn();
    }

    /// <summary>
    /// Zero width or height hides the area. Otherwise the scale is target size / sprite size × 4;
    /// for example, a width of 100 on a sprite 50 wide gives an x scale of 8. x and y are world
    /// coordinates, and the existing z is kept.
    /// </summary>
    public void SetAreaSizePosition(float width, float height, float x, float y)
    {
        if (width == 0 || height == 0)
            Area.gameObject.SetActive(false);
        else
        {
            Area.gameObject.SetActive(true);
            Area.transform.localScale = new Vector3(
                                width / Area.width * 4f,
                                height / Area.height * 4f,
                                1);

            Area.transform.position = new Vector3(x, y, Area.transform.position.z);
        }
    }

    /// <summary>
    /// An id of -1 means no character: the animation is left alone and the text is shown solo.
    /// interactive true hooks del to the button, shows the bars and shows the button. interactive
    /// false unhooks del, hides the bars and hides the button.
    /// </summary>
    public IEnumerator ShowScene(int id, string text, int position, bool interactive, EZValueChangedDelegate del)
    {
        // Destroying the FadingSprite stops any blink from the previous scene, so
        // MakeTheButtonBlink can add a fresh one later.
        if (button.GetComponent<FadingSprite>() != null)
        {
            Destroy(button.GetComponent<FadingSprite>());
        }

        if (interactive)
        {
            // The delegate is removed before it is added, so repeated scenes do not register del
            // more than once.
            button.RemoveValueChangedDelegate(del);
            button.AddValueChangedDelegate(del);
        }
        else
        {
            button.RemoveValueChangedDelegate(del);
        }

        if (interactive)
        {
            // Only this blackout step is waited on through its coroutine; the later steps are
            // started and then spaced with fixed waits.
            yield return MonoBehaviorExt.StartSecureCoroutine(this, ShowBlackouts(true), null);
        }

        if (characterShown)
        {
            // The character is replaced only when its animation index or its side changes. In that
            // case the text goes first, then the character, 0.3 s apart. HideCharacter clears
            // characterShown, so the check further down then takes the full show path.
            if ((id != Character.GetComponent<PackedSprite>().CurAnimIndex) || (this.position != position))
            {
                MonoBehaviorExt.StartSecureCoroutine(this, HideText(), null);
                yield return new WaitForSeconds(0.3f);
                MonoBehaviorExt.StartSecureCoroutine(this, HideCharacter(), null);
                yield return new WaitForSeconds(0.3f);
            }
        }
        else
        {
            // With no character on screen, a solo bubble left over from the previous scene is
            // dismissed before the new one appears.
            if (textShown)
            {
                MonoBehaviorExt.StartSecureCoroutine(this, HideText(), null);
                yield return new WaitForSeconds(0.3f);
            }
        }

        if (!interactive)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, ShowBlackouts(false), null);
            yield return new WaitForSeconds(0.1f);
        }

        if (id != -1)
        {
            // The animation is set before ShowCharacter starts, so the sprite already shows the
            // new character while it transitions in.
            Character.GetComponent<PackedSprite>().PlayAnim(id);
        }

        if (interactive)
        {
            button.gameObject.SetActive(true);
        }
        else
        {
            button.gameObject.SetActive(false);
        }

        // When the same character stays on the same side, only the text is swapped and the blink
        // is restarted; the bubble is not moved.
        if (!characterShown)
        {
            if (id != -1)
            {
                MonoBehaviorExt.StartSecureCoroutine(this, ShowCharacter(id, position), null);
                yield return new WaitForSeconds(0.3f);
            }

            MonoBehaviorExt.StartSecureCoroutine(this, ShowText(text, position, (id == -1)), null);

            yield return new WaitForSeconds(0.2f);
        }
        else
        {
            Text.SetText(text, null, Device.IsMobile());
            MakeTheButtonBlink();
        }

        if (GameManager.Instance.TutorialEngine != null)
        {
            GameManager.Instance.TutorialEngine.TransitionEnd();
        }

        // Stored last, so the comparison near the top of the next call sees this scene's side.
        this.position = position;
    }

    /// <summary>
    /// A FadingSprite is added only when none is present, so repeated calls never stack blinks.
    /// </summary>
    public void MakeTheButtonBlink()
    {
        if (button.GetComponent<FadingSprite>() == null)
        {
            FadingSprite sprite = button.gameObject.AddComponent<FadingSprite>();
            sprite.FadeToBlack();
            sprite.StartAppear();
        }
    }

    /// <summary>
    /// The text is dismissed first, then the character 0.3 s later. donthidebars keeps the
    /// letterbox bars on screen, and dontUnlock skips the tutorial engine's TransitionEnd call. del
    /// is always removed from the button.
    /// </summary>
    public IEnumerator HideScene(EZValueChangedDelegate del, bool donthidebars, bool dontUnlock)
    {
        MonoBehaviorExt.StartSecureCoroutine(this, HideText(), null);
        yield return new WaitForSeconds(0.3f);


        if (characterShown)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, HideCharacter(), null);
            yield return new WaitForSeconds(0.3f);
        }

        if (!donthidebars)
            MonoBehaviorExt.StartSecureCoroutine(this, ShowBlackouts(false), null);
        button.RemoveValueChangedDelegate(del);
        if (GameManager.Instance.TutorialEngine != null && !dontUnlock)
        {
            GameManager.Instance.TutorialEngine.TransitionEnd();
        }
    }
}
