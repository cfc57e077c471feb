/*
 * Draws the frame rate of the latest frame, computed as 1 / Time.deltaTime, as a label near the
 * bottom-left of the screen on every GUI pass.
 */
using UnityEngine;

public class DisplayFps : MonoBehaviour
{
    void OnGUI()
    {
        float fps = 1.0f / Time.deltaTime;
        
        GUI.Label(new UnityEngine.Rect(10,
                                    Screen.height - 50,
                                    150,
                                    100),
                  "FPS: " + fps);
    }
}
