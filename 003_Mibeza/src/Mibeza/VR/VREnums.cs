/*
 * Hand pose identifiers and a two-way reference point, Ground or Eye. Default and Ground are the
 * zero members.
 */
namespace Mibeza.VR
{
    public enum HandPoseId
    {
        Default,
        Generic,
        PingPongBall,
        Controller
    }

    public enum ReferencePoint
    {
        Ground,
        Eye
    }
}
