/*
 * Drives the engine through the Schedule test helper on the weekday calendar and checks remaining
 * early dates, statuses and project finishes, the four constraint types, a backward and a forward
 * impulse, and ALAP finalization with and without an impulse.
 */
using System.Collections.Generic;
using Primavera.Scheduling;
using UtilFs.Collections;
using Xunit;
using static Da.Tests.Schedule;
using static Primavera.Scheduling.RelationshipType;

namespace Da.Tests;

public class EngineTests
{
    static (int start, int finish) Dates(ForwardPassOutput output, int id) =>
        (output.actRemEarlyStarts.rawArrayUnsafe[id], output.actRemEarlyFinishes.rawArrayUnsafe[id]);

    [Fact]
    public void ForwardPassComputesRemainingEarlyDates()
    {
        var s = new Schedule();
        var done = s.Add(0);
        (s[done].actualStart, s[done].actualFinish) = (At(0, 8), At(0, 17));
        var fourDays = s.Add(4 * 540, (done, FinishToStart, 0));
        var afterWeekend = s.Add(540, (fourDays, FinishToStart, 0));
        var startToStart = s.Add(60, (fourDays, StartToStart, 120));
        var finishToFinish = s.Add(120, (startToStart, FinishToStart, 0), (afterWeekend, FinishToFinish, 60));
        var inProgress = s.Add(240, (afterWeekend, FinishToStart, 0));
        s[inProgress].actualStart = At(0, 8);
        var milestone = s.Add(0, (finishToFinish, FinishToStart, 0), (inProgress, FinishToStart, 0));
        s[milestone].predsOffset_activityType |= (int)ActivityType.Milestone;

        var output = s.Pass(At(1, 8));

        Assert.Equal((At(0, 8), At(0, 17)), Dates(output, done));
        // The logical start is never before the Tuesday 08:00 data date, so four days run to
        // Friday 17:00.
        Assert.Equal((At(1, 8), At(4, 17)), Dates(output, fourDays));
        // Friday 17:00 and Monday 08:00 share working time 2700; this undriven start takes the
        // Monday reading.
        Assert.Equal((At(7, 8), At(7, 17)), Dates(output, afterWeekend));
        // Start-to-start lag of 120 from Tuesday 08:00: working 540 + 120 = 660, Tuesday 10:00.
        Assert.Equal((At(1, 10), At(1, 11)), Dates(output, startToStart));
        // The finish-to-finish date, Monday 17:00 plus 60 working minutes, is the next Tuesday
        // 09:00 (working 3300). By logic the work would finish Tuesday 13:00, earlier, so the
        // finish moves to 09:00 and the start to 3300 − 120 = 3180, Monday 16:00.
        Assert.Equal((At(7, 16), At(8, 9)), Dates(output, finishToFinish));
        // Despite its Monday actual start, the remaining work waits for its predecessor under
        // retained logic.
        Assert.Equal((At(8, 8), At(8, 12)), Dates(output, inProgress));
        // The milestone follows the later of its predecessors' finishes, 09:00 and 12:00.
        Assert.Equal((At(8, 12), At(8, 12)), Dates(output, milestone));
        Assert.Equal(
            new[] { ActivityStatus.Finished, ActivityStatus.NotStarted, ActivityStatus.NotStarted, ActivityStatus.NotStarted, ActivityStatus.NotStarted, ActivityStatus.InProgress, ActivityStatus.NotStarted },
            output.actStatuses.rawArrayUnsafe);
        Assert.Equal(At(8, 12), output.projectFinish);
        // No activity is ALAP, so the two finishes agree.
        Assert.Equal(output.projectFinish, output.postALAPProjectFinish);
    }

    [Fact]
    public void ConstraintsMoveTheDatesTheyBound()
    {
        // A two-hour activity after a predecessor that finishes Monday 17:00: by logic Tuesday 08:00-10:00.
        (int start, int finish, int logicalStart) Constrained(ActivityConstraintType type, int date, int actualStart = int.MaxValue)
        {
            var s = new Schedule();
            var constrained = s.Add(120, (s.Add(540), FinishToStart, 0));
            s.Constrain(constrained, type, date);
            s[constrained].actualStart = actualStart;
            var output = s.Pass(At(0, 8));
            return (output.actRemEarlyStarts.rawArrayUnsafe[constrained], output.actRemEarlyFinishes.rawArrayUnsafe[constrained], output.actLogicalEarlyStarts.rawArrayUnsafe[constrained]);
        }

        // Mandatory constraints leave the logical early start at int.MaxValue; the on-or-after
        // ones record the predecessor's Monday 17:00 finish.
        Assert.Equal((At(0, 10), At(0, 12), int.MaxValue), Constrained(ActivityConstraintType.MandatoryStart, At(0, 10)));
        // Start is the working time of 12:00 (240) less 120, which is 120, Monday 10:00.
        Assert.Equal((At(0, 10), At(0, 12), int.MaxValue), Constrained(ActivityConstraintType.MandatoryFinish, At(0, 12)));
        // 60 − 120 would fall before the data date, so the start clamps to 08:00 and the finish
        // grows to 10:00.
        Assert.Equal((At(0, 8), At(0, 10), int.MaxValue), Constrained(ActivityConstraintType.MandatoryFinish, At(0, 9)));
        Assert.Equal((At(2, 10), At(2, 12), At(0, 17)), Constrained(ActivityConstraintType.StartOnOrAfter, At(2, 10)));
        // A date earlier than the logical Tuesday 08:00 start moves nothing.
        Assert.Equal((At(1, 8), At(1, 10), At(0, 17)), Constrained(ActivityConstraintType.StartOnOrAfter, At(0, 9)));
        // Working time of Wednesday 12:00 is 1320; less 120 gives 1200, Wednesday 10:00.
        Assert.Equal((At(2, 10), At(2, 12), At(0, 17)), Constrained(ActivityConstraintType.FinishOnOrAfter, At(2, 12)));
        Assert.Equal((At(1, 8), At(1, 10), At(0, 17)), Constrained(ActivityConstraintType.FinishOnOrAfter, At(1, 9)));
        // With an actual start the later StartOnOrAfter date leaves the logical dates in place.
        Assert.Equal((At(1, 8), At(1, 10), At(0, 17)), Constrained(ActivityConstraintType.StartOnOrAfter, At(2, 10), actualStart: At(0, 8)));
    }

    [Fact]
    public void BackwardImpulseStartsADrivenActivityAtItsPredecessorsFinish()
    {
        var s = new Schedule();
        var driven = s.Add(60, (s.Add(5 * 540), FinishToStart, 0));
        var output = s.Pass(At(0, 8));
        // The five-day predecessor finishes Friday 17:00, read as Monday 08:00 for the undriven
        // start.
        Assert.Equal((At(7, 8), At(7, 9)), Dates(output, driven));

        // drivenByPrec marks only the driven activity, index 1.
        var impulse = new ImpulseData(int.MaxValue, int.MaxValue, int.MaxValue, null, new(new[] { false, true }),
            TypedIndexArray<bool>.Empty, TypedIndexArray<bool>.Empty, new(new bool[2]), null, TypedIndexArray<bool>.Empty);
        s.Pass(At(0, 8), output: output, impulse: Impulse.Backward, impulseData: impulse);

        // Marked as driven, the start takes the Friday 17:00 reading of the same working time; the
        // finish stays.
        Assert.Equal((At(4, 17), At(7, 9)), Dates(output, driven));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void ForwardImpulseFindsTheDrivingActivities(int inProgressRelatedToUnDone)
    {
        var s = new Schedule();
        var first = s.Add(600);
        var successor = s.Add(120, (first, FinishToStart, 0));
        var inProgress = s.Add(300);
        s[inProgress].actualStart = At(0, 8);
        var lagged = s.Add(60, (first, StartToStart, 60));
        var constrained = s.Add(60, (inProgress, FinishToStart, 0));
        s.Constrain(constrained, ActivityConstraintType.StartOnOrAfter, At(0, 16));
        var output = s.Pass(At(0, 8));

        var impulse = new ImpulseData(0, 0, 0, new Dictionary<int, int> { [inProgress] = inProgressRelatedToUnDone }, TypedIndexArray<bool>.Empty,
            new(new bool[5]), new(new bool[5]), new(new bool[5]), new HashSet<int>(), new(new bool[5]));
        // The data date moves to Monday 10:00, reusing the first pass's output.
        s.Pass(At(0, 10), output: output, impulse: Impulse.Forward, impulseData: impulse);

        // The in-progress activity's remaining work starts at the data date: it drives only when
        // nothing undone relates to it, and then it drives the constrained activity's logical start.
        bool drives = inProgressRelatedToUnDone == 0;
        // 600 working minutes from 10:00: working 120 + 600 = 720, Tuesday 11:00.
        Assert.Equal((At(0, 10), At(1, 11)), Dates(output, first));
        Assert.Equal((At(1, 11), At(1, 13)), Dates(output, successor));
        // Start-to-start lag 60 from first's new 10:00 start.
        Assert.Equal((At(0, 11), At(0, 12)), Dates(output, lagged));
        // A link is recomputed only from a driving predecessor; the other keeps its earlier date.
        Assert.Equal(drives ? At(0, 15) : At(0, 13), output.actLogicalEarlyStarts.rawArrayUnsafe[constrained]);
        Assert.Equal(new[] { true, true, drives, true, false }, impulse.visited1.rawArrayUnsafe);
        Assert.Equal(new[] { false, true, false, true, false }, impulse.visited0.rawArrayUnsafe);
        Assert.Equal(new[] { true, true, true, true, false }, impulse.datesChanged.rawArrayUnsafe);
        Assert.Equal(new[] { false, true, false, true, drives }, impulse.logicalStartDriven.rawArrayUnsafe);
        // The distances came in as 0 and are rewritten by the pass, even to int.MaxValue.
        Assert.Equal(drives ? 60 : int.MaxValue, impulse.minUntilNextPotentialIsShiftingChange);
        Assert.Equal(360, impulse.minUntilNextStartJump);
        Assert.Equal(drives ? 120 : 240, impulse.minUntilNextFinishJump);
    }

    [Fact]
    public void AlapActivitiesFinishAsLateAsTheirSuccessorsAllow()
    {
        var s = new Schedule();
        s.Add(5 * 540);
        // 1200 working minutes from Monday 08:00 finish Wednesday 10:00, the earliest start of
        // both later activities.
        var wednesday10 = s.Add(1200);
        int toFinishToStart = s.Add(120), toStartToStart = s.Add(60), toFinishToFinish = s.Add(60);
        s.Add(60, (toFinishToStart, FinishToStart, 0), (wednesday10, FinishToStart, 0));
        // This activity can start Wednesday 10:00 and finish 11:00, so the start-to-start
        // predecessor must start by working 1200 − 120 = 1080, Wednesday 08:00, and the
        // finish-to-finish one finish by 1260 − 60 = 1200, Wednesday 10:00.
        s.Add(60, (toStartToStart, StartToStart, 120), (toFinishToFinish, FinishToFinish, 60), (wednesday10, FinishToStart, 0));
        int last = s.Add(60), started = s.Add(60);
        s[started].actualStart = At(0, 8);
        foreach (var id in new[] { toFinishToStart, toStartToStart, toFinishToFinish, last, started }) s[id].isALAP = true;

        // Without finalization each ALAP activity keeps its early Monday dates.
        var unfinalized = s.Pass(At(0, 8));
        Assert.Equal((At(0, 8), At(0, 10)), Dates(unfinalized, toFinishToStart));
        Assert.Equal(At(4, 17), unfinalized.postALAPProjectFinish);

        var output = s.Pass(At(0, 8), finalizeALAPs: true);
        Assert.Equal((At(2, 8), At(2, 10)), Dates(output, toFinishToStart));
        Assert.Equal((At(2, 8), At(2, 9)), Dates(output, toStartToStart));
        Assert.Equal((At(2, 9), At(2, 10)), Dates(output, toFinishToFinish));
        // No successors: bounded by the project finish, Friday 17:00.
        Assert.Equal((At(4, 16), At(4, 17)), Dates(output, last));
        // Started activities are not moved.
        Assert.Equal((At(0, 8), At(0, 9)), Dates(output, started));
        Assert.Equal(At(4, 17), output.postALAPProjectFinish);

        var impulse = new ImpulseData(0, 0, 0, new Dictionary<int, int> { [started] = 0 }, TypedIndexArray<bool>.Empty,
            new(new bool[9]), new(new bool[9]), new(new bool[9]), new HashSet<int> { started }, new(new bool[9]));
        s.Pass(At(0, 8), finalizeALAPs: true, output: output, impulse: Impulse.Forward, impulseData: impulse);
        // The set is compared after the pass and holds just the four moved activities, not the
        // started one it held beforehand.
        Assert.True(impulse.affectedActivities.SetEquals(new[] { toFinishToStart, toStartToStart, toFinishToFinish, last }));
    }
}
