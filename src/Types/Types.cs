namespace Types;

/// <summary>
/// Payload types of the schedule cache. Nothing in the library reads a member of them yet.
/// </summary>
public sealed class WbsOutputs
{
}

public sealed class ScheduleCalculationOutputs
{
}
