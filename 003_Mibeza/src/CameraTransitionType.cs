/// <summary>
/// The type of camera transition to play when transitioning to or from a wearable display
/// </summary>
public enum CameraTransitionType
{
    /// <summary>
    /// A transition for switching instantly between the interface and the wearable display
    /// </summary>
    None = 0,
    /// <summary>
    /// A transition that fades the interface to black and then back to normal
    /// </summary>
    Fade = 2,
    /// <summary>
    /// A transition that uses a lerp to smoothly transition between the interface and the wearable display
    /// </summary>
    Lerp = 3
}
