/*
 * Fires OnResize whenever the world position of the GUI camera's bottom-left viewport corner
 * changes between frames, as happens on a screen resize. The stored corner starts at zero, so the
 * first checked frame fires unless the corner lies at the origin.
 */
using UnityEngine;

public class ResizeGuard : MonoBehaviour {

    private Camera guiCamera;
    public Camera GuiCamera { get { return guiCamera; } }

    #region events
    private Vector3 cameraCorner;
    public delegate void OnResizeEvent();
    public event OnResizeEvent OnResize;
    #endregion
    
    void Start() {
        guiCamera = Device.GetCamera(Device.Cameras.Gui);
    }

    public void ClearEvent() {
        OnResize = null;
    }

    void Update() {
        if (guiCamera != null) {
            Vector3 newCameraCorner = guiCamera.ViewportToWorldPoint(Vector3.zero);
            if (cameraCorner != newCameraCorner && OnResize != null) {
                OnResize();
            }
            cameraCorner = newCameraCorner;
        }
    }
}
