/*
 * Builds small schedules and runs the forward pass over them in tests. Add appends an activity and
 * its predecessor links to flat lists, and Constrain patches a constraint into an activity already
 * added. Inputs copies those lists into the arrays the engine reads. Pass runs the engine on those
 * inputs with fresh buffers and an output sized from the same lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Primavera.Scheduling;
using Scheduling.Impulses;

namespace Da.Tests;

// Builds a small schedule on a Monday-to-Friday 08:00-17:00 calendar. Activities are added in
// topological order and take ids 0, 1, 2...
sealed class Schedule
{
    /// <summary>
    /// Windows are in minutes from the week's start, matching At: At(1, 8) = 1920 is the start of
    /// the second window.
    /// </summary>
    public static readonly Calendars.ProcessedCalendar Weekdays = new((480, 1020), (1920, 2460), (3360, 3900), (4800, 5340), (6240, 6780));

    public static int At(int day, int hour, int minute = 0) => day * 1440 + hour * 60 + minute;

    readonly List<ActivityInputs> activities = new();
    readonly List<RelationshipInputs> predecessors = new();
    readonly List<int> lags = new();

    /// <summary>
    /// The reference points into the list's backing storage, so it is only valid until a later Add
    /// grows the list.
    /// </summary>
    public ref ActivityInputs this[int id] => ref CollectionsMarshal.AsSpan(activities)[id];

    public int Add(int duration, params (int pred, RelationshipType type, int lag)[] links)
    {
        int id = activities.Count;
        // The activity's first predecessor index is stored shifted left by three bits, which
        // leaves the low three bits zero.
        activities.Add(new ActivityInputs
        {
            id = id, remainingDuration = duration, actualStart = Int32.MaxValue, actualFinish = Int32.MaxValue,
            exists_activityConstraint = Int32.MinValue, predsOffset_activityType = predecessors.Count << 3,
        });
        // An activity with no links still gets one entry with only bit 27 set, so its run of
        // predecessors is never empty.
        if (links.Length == 0) predecessors.Add(new RelationshipInputs { exists_ignored_hasLag_unused_isFinal_relType_id = 1 << 27 });
        for (int i = 0; i < links.Length; ++i)
        {
            var (pred, type, lag) = links[i];
            var isFinal = i == links.Length - 1 ? 1 << 27 : 0;
            // The top bit is set, bit 29 is set when the lag is nonzero, the type sits at bit 25,
            // and the low bits hold the lag's index. For example, the second of two links with lag
            // 0 and lags.Count 1 gives MinValue | 1<<27 | type<<25 | 1.
            predecessors.Add(new RelationshipInputs
            {
                relatedId = pred,
                exists_ignored_hasLag_unused_isFinal_relType_id = Int32.MinValue | (lag != 0 ? 1 << 29 : 0) | isFinal | (int)type << 25 | lags.Count,
            });
            lags.Add(lag);
        }
        return id;
    }

    public void Constrain(int id, ActivityConstraintType type, int date)
    {
        // The OR keeps the top bit set by Add, and the date sits above the three low bits that
        // hold the type.
        this[id].exists_activityConstraint |= date << 3 | (int)type;
        // This assigns the whole field, so any other flags in it are replaced.
        this[id].hasSuspension_hasExternalEarlyStart_isConstrained = 0b100;
    }

    public ScheduleInputs<UnifiedCalendarVersion> Inputs(int dataDate) => new()
    {
        dataDate = dataDate,
        topoSortedActivityIds = Enumerable.Range(0, activities.Count).ToArray(),
        activities = new(activities.ToArray()),
        calendars = new(new[] { Weekdays }),
        remLags = new(lags.ToArray()),
        predecessors = new(predecessors.ToArray()),
    };

    public ForwardPassOutput Output() => new(activities.Count, lags.Count);

    // A pass in any mode on the given output; the None pass reads nothing of the impulse data.
    public ForwardPassOutput Pass(int dataDate, bool finalizeALAPs = false, ForwardPassOutput output = null, Impulse impulse = Impulse.None, ImpulseData impulseData = null)
    {
        // Passing an earlier output makes the pass write into that same object.
        output ??= Output();
        Engine.forwardPassSDARetainedLogic(finalizeALAPs, Inputs(dataDate), new ScheduleCalculationBuffers(activities.Count), output, impulse, impulseData ?? ImpulseDefaults.DefaultImpulse);
        return output;
    }
}
