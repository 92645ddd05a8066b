using UnityEngine;

public class DebugCameraController : MonoBehaviour
{
    #region Variables
    public float mainSpeed = 10.0f; //regular speed
    /// <summary>
    /// Added speed per unit of time shift is held, capped by maxShift.
    /// </summary>
    public float shiftAdd = 250.0f; //multiplied by how long shift is held.  Basically running
    public float maxShift = 1000.0f; //Maximum speed when holdin gshift
    public float camSens = 0.25f; //How sensitive it with mouse
    /// <summary>
    /// Starting mouse position so the first frame's delta is measured from near the screen middle.
    /// </summary>
    public Vector3 lastMouse = new Vector3(255, 255, 255); //kind of in the middle of the screen, rather than at the top (play)
    private float totalRun = 1.0f;
    #endregion

    [Header("Camera")]
    public Camera camera;


    #region Zoom
    [Header("Zoom")]
    public float minZoom = 5.0f;
    public float maxZoom = 250.0f;
    public float zoomSpeed = 10.0f;
    /// <summary>
    /// Starting field of view in degrees; minZoom and maxZoom bound it.
    /// </summary>
    private float zoom = 60.0f;
    #endregion



    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
	{
        Zoom();
	}

    private Vector3 GetBaseInput()
    {
        // Always returns a zero vector, so there is no keyboard movement.
        return new Vector3();
    }

    public void DoCalculation()
    {
    }

    void Zoom()
    {
    }
}
