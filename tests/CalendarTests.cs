/*
 * Checks the Monday-to-Friday 08:00-17:00 test calendar: real minutes mapped to cumulative working
 * minutes and back, shifts to the next period edge, distances and counts of working time, and
 * times before the origin matching the same weekday and hour one week later.
 */
using Xunit;
using static Da.Tests.Schedule;

namespace Da.Tests;

public class CalendarTests
{
    /// <summary>
    /// Seven days of 1440 minutes.
    /// </summary>
    const int Week = 10080;

    [Fact]
    public void WeekdayCalendarMapsBetweenRealAndWorkingTime()
    {
        var calendar = Weekdays;
        // 6780 and 10560 minutes from the origin.
        int friday17 = At(4, 17), monday8 = At(7, 8);

        // A Friday 17:00 finish and the next Monday 08:00 start share one working time.
        Assert.Equal(5 * 540, calendar.ToWorkingTime(friday17));
        Assert.Equal(calendar.ToWorkingTime(friday17), calendar.ToWorkingTimeUnsafe(monday8));
        // The same working time, 2700, reads as Monday 08:00 when taken as a start and as Friday
        // 17:00 when taken as a finish.
        Assert.Equal(monday8, calendar.ToRealTimeStart(5 * 540));
        Assert.Equal(friday17, calendar.ToRealTimeFinish(5 * 540));
        Assert.Equal(At(2, 10), calendar.ToRealTimeStart(calendar.ToWorkingTime(At(2, 10))));
        Assert.Equal(At(2, 10), calendar.ToRealTimeFinish(calendar.ToWorkingTime(At(2, 10))));

        Assert.Equal(At(2, 10), calendar.ShiftToNextStartOrFinish(At(2, 10)));
        Assert.Equal(At(2, 8), calendar.ShiftToNextStartOrFinish(At(2, 8)));
        Assert.Equal(At(2, 17), calendar.ShiftToNextStartOrFinish(At(2, 17)));
        // Wednesday 20:00 lies outside a period and moves to Thursday 08:00, as Saturday noon
        // below moves to Monday 08:00.
        Assert.Equal(At(3, 8), calendar.ShiftToNextStartOrFinish(At(2, 20)));
        Assert.Equal(monday8, calendar.ShiftToNextStartOrFinish(At(5, 12)));

        // Seven hours remain until Wednesday's 17:00 close.
        Assert.Equal(7 * 60, calendar.GetRealTimeDistanceToNextNonworkingPeriod(At(2, 10)));
        Assert.Equal(0, calendar.GetRealTimeDistanceToNextNonworkingPeriod(At(2, 17)));
        Assert.Equal(0, calendar.GetRealTimeDistanceToNextNonworkingPeriod(At(5, 12)));
        // Four hours on Friday afternoon plus four on Monday morning.
        Assert.Equal(8 * 60, calendar.GetWorkingMinutesBetween(At(4, 12), At(7, 11)));

        // Before the origin: the same weekday and hour one week later, less one week's work.
        foreach (var t in new[] { At(2, 10), At(2, 17), At(0, 8), At(4, 17), At(5, 12), At(6, 23, 59) })
        {
            int w = calendar.ToWorkingTime(t);
            // 2700 is one week's work, 5 × 540 minutes.
            Assert.Equal(w - 2700, calendar.ToWorkingTime(t - Week));
            Assert.Equal(calendar.ToRealTimeStart(w) - Week, calendar.ToRealTimeStart(w - 2700));
            Assert.Equal(calendar.ToRealTimeFinish(w) - Week, calendar.ToRealTimeFinish(w - 2700));
            Assert.Equal(calendar.ShiftToNextStartOrFinish(t) - Week, calendar.ShiftToNextStartOrFinish(t - Week));
            Assert.Equal(calendar.GetRealTimeDistanceToNextNonworkingPeriod(t), calendar.GetRealTimeDistanceToNextNonworkingPeriodForNegative(t - Week));
        }
    }
}
