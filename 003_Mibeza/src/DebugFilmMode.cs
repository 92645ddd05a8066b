/*
 * Sets up a separate film camera for taking stills. On start it activates a second display when
 * one exists, puts the film camera at the active rig camera's position with that camera's pitch
 * and yaw, and resets its field of view. Public methods take a PNG screenshot with the overlay
 * hidden, hide or show the sequencer UI, and restore the stored position or the default field of
 * view.
 */
using System.IO;
using Mibeza;
using Mibeza.Utility;
using Mibeza.VR;
using UnityEngine;

public class DebugFilmMode : MonoBehaviour
{
    #region Private

    [SerializeField] GameObject overlayCanvas;
    [SerializeField] GameObject sequencerObj;
    [SerializeField] GameObject filmCamera;

    SimpleCameraScreenshot screenshotScript;
    Vector3 orginalPosition;
    bool menusShowing = true;

    #endregion


    #region Private methods

    void Start()
    {
        if (Display.displays.Length > 1)
        {
            Display.displays[1].Activate();
        }

        // This is read by ResetPosition, so it has to be stored first; calling ResetPosition
        // earlier would move the film camera to the zero vector.
        orginalPosition = PlayerRigManager.Instance.ActiveRig.camera.transform.position;

        ResetPosition();
        ResetZoom();

        screenshotScript = filmCamera.GetComponent<SimpleCameraScreenshot>();
    }

    void Update()
    {
    }

    #endregion

    #region Public methods

    public void TakeScreenshot()
    {
        overlayCanvas.SetActive(false);

        // ToFileTime gives a number that grows with the current time, so successive screenshots
        // get distinct file names in the user's Pictures folder.
        var screenshotPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures), "Mibeza Screenshot " + System.DateTime.Now.ToFileTime().ToString() + ".png");
        screenshotScript.SnapshotTo(screenshotPath);

        overlayCanvas.SetActive(true);
    }

    public void ToggleMenus()
    {
        // Scaling to zero hides the sequencer while leaving it active; menusShowing starts true,
        // so the first call hides it.
        sequencerObj.transform.localScale = menusShowing ? Vector3.zero : Vector3.one;
        menusShowing = !menusShowing;
    }

    public void ResetZoom()
    {
        filmCamera.GetComponent<Camera>().fieldOfView = 60;
    }

    public void ResetPosition()
    {
        filmCamera.transform.position = orginalPosition;
        // Roll is forced to zero so the film camera stays level whatever the rig camera's roll.
        filmCamera.transform.eulerAngles = new Vector3(PlayerRigManager.Instance.ActiveRig.camera.transform.eulerAngles.x, PlayerRigManager.Instance.ActiveRig.camera.transform.eulerAngles.y, 0);
    }

    #endregion

}
