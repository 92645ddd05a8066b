/// <summary>
/// Observation slide helpers. SlideDescription_Observation imports it statically but declares
/// the item states it reads itself, so it has no members.
/// </summary>
public static class ObservationController
{
}
