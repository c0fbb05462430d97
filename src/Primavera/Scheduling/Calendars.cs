using System;

namespace Primavera.Scheduling;

public static class Calendars
{
    /// <summary>
    /// A weekly working pattern. Working time w of a real time t is the count of working minutes
    /// from the origin (a Monday 00:00) to t.
    /// </summary>
    public sealed class ProcessedCalendar
    {
        const int Week = 7 * 24 * 60;

        readonly int[] starts, finishes, workingBefore;
        readonly int weeklyWorkingMinutes;

        /// <param name="weeklyPeriods">Minutes of the week, sorted, not overlapping, at least one.</param>
        public ProcessedCalendar(params (int start, int finish)[] weeklyPeriods)
        {
            starts = new int[weeklyPeriods.Length];
            finishes = new int[weeklyPeriods.Length];
            workingBefore = new int[weeklyPeriods.Length];
            for (int i = 0; i < weeklyPeriods.Length; ++i)
            {
                (starts[i], finishes[i]) = weeklyPeriods[i];
                workingBefore[i] = weeklyWorkingMinutes;
                weeklyWorkingMinutes += finishes[i] - starts[i];
            }
        }

        /// <summary>For t &gt;= 0 only.</summary>
        public int ToWorkingTimeUnsafe(int t) => ToWorkingTime(t / Week, t % Week);

        public int ToWorkingTime(int t) => ToWorkingTime(FloorDiv(t, Week), FloorMod(t, Week));

        int ToWorkingTime(int week, int minuteOfWeek)
        {
            int w = week * weeklyWorkingMinutes;
            for (int i = 0; i < starts.Length && starts[i] < minuteOfWeek; ++i)
                w += Math.Min(minuteOfWeek, finishes[i]) - starts[i];
            return w;
        }

        /// <summary>Where work at working time w goes on: at a boundary, the next period's start.</summary>
        public int ToRealTimeStart(int w)
        {
            int week = FloorDiv(w, weeklyWorkingMinutes), rest = FloorMod(w, weeklyWorkingMinutes), i = starts.Length - 1;
            while (workingBefore[i] > rest) --i;
            return week * Week + starts[i] + rest - workingBefore[i];
        }

        /// <summary>The earliest time reaching working time w: at a boundary, the previous period's finish.</summary>
        public int ToRealTimeFinish(int w)
        {
            int week = FloorDiv(w - 1, weeklyWorkingMinutes), rest = w - week * weeklyWorkingMinutes, i = starts.Length - 1;
            while (workingBefore[i] >= rest) --i;
            return week * Week + starts[i] + rest - workingBefore[i];
        }

        /// <summary>t when it lies within a working period, its bounds included; else the next period's start.</summary>
        public int ShiftToNextStartOrFinish(int t)
        {
            int minuteOfWeek = FloorMod(t, Week), weekStart = t - minuteOfWeek;
            for (int i = 0; i < starts.Length; ++i)
            {
                if (minuteOfWeek <= finishes[i]) return weekStart + Math.Max(minuteOfWeek, starts[i]);
            }
            return weekStart + Week + starts[0];
        }

        /// <summary>For t &gt;= 0: minutes from t to the finish of the working period holding t; 0 outside one.</summary>
        public int GetRealTimeDistanceToNextNonworkingPeriod(int t) => DistanceToPeriodFinish(t % Week);

        /// <summary>As GetRealTimeDistanceToNextNonworkingPeriod, for t &lt; 0.</summary>
        public int GetRealTimeDistanceToNextNonworkingPeriodForNegative(int t) => DistanceToPeriodFinish(FloorMod(t, Week));

        int DistanceToPeriodFinish(int minuteOfWeek)
        {
            for (int i = 0; i < starts.Length; ++i)
            {
                if (starts[i] <= minuteOfWeek && minuteOfWeek < finishes[i]) return finishes[i] - minuteOfWeek;
            }
            return 0;
        }

        public int GetWorkingMinutesBetween(int a, int b) => ToWorkingTime(b) - ToWorkingTime(a);

        static int FloorDiv(int a, int b) => a / b - (a % b < 0 ? 1 : 0);

        static int FloorMod(int a, int b) => (a % b + b) % b;
    }
}
