using System;
using System.Collections.Generic;
using UtilFs.Collections;

namespace Primavera.Scheduling;

// All times are whole minutes from an origin that is a Monday 00:00. int.MaxValue means "none"
// (no actual start, no actual finish).

public enum Impulse { None, Backward, Forward }

public enum ActivityType { TaskDependent, StartMilestone, Milestone }

public enum ActivityConstraintType { StartOnOrAfter, FinishOnOrAfter, MandatoryStart, MandatoryFinish }

public enum RelationshipType { FinishToStart, StartToStart, FinishToFinish, StartToFinish }

public enum ActivityStatus { NotStarted, InProgress, Finished }

/// <summary>Marker for the calendar version a schedule was read with; the engine doesn't read it.</summary>
public sealed class UnifiedCalendarVersion
{
}

public struct ActivityInputs
{
    public int id;
    public int calendarId;
    /// <summary>Working minutes in the activity's calendar.</summary>
    public int remainingDuration;
    public int actualStart;
    public int actualFinish;
    /// <summary>As late as possible: moved by the ALAP finalization.</summary>
    public bool isALAP;
    /// <summary>Bit 31 exists; bits 3-30 the constraint date; bits 0-2 the ActivityConstraintType.</summary>
    public int exists_activityConstraint;
    /// <summary>predsOffset &lt;&lt; 3 | ActivityType; predsOffset indexes ScheduleInputs.predecessors.</summary>
    public int predsOffset_activityType;
    /// <summary>0b100 is "has a constraint".</summary>
    public int hasSuspension_hasExternalEarlyStart_isConstrained;
}

public struct RelationshipInputs
{
    /// <summary>
    /// Bit 31 exists, 30 ignored, 29 has lag, 28 unused, 27 isFinal (last predecessor of the
    /// activity), bits 25-26 RelationshipType, bits 0-24 the relationship index.
    /// </summary>
    public int exists_ignored_hasLag_unused_isFinal_relType_id;
    /// <summary>The predecessor's activity id.</summary>
    public int relatedId;
}

public sealed class ScheduleInputs<T>
{
    public int dataDate;
    public int activeActivityOffset;
    public int[] topoSortedActivityIds;
    public TypedIndexArray<ActivityInputs> activities;
    public TypedIndexArray<Calendars.ProcessedCalendar> calendars;
    /// <summary>Working minutes in the predecessor's calendar, indexed by relationship index.</summary>
    public TypedIndexArray<int> remLags;
    public TypedIndexArray<RelationshipInputs> predecessors;
    public bool ignoreRetainedLogicForStartToStart;
}

public sealed class ForwardPassOutput
{
    public int inputDataDate;
    public int projectFinish;
    public int postALAPProjectFinish;
    public readonly TypedIndexArray<int> actRemEarlyStarts;
    public readonly TypedIndexArray<int> actRemEarlyFinishes;
    public readonly TypedIndexArray<int> actLogicalEarlyStarts;
    public readonly TypedIndexArray<ActivityStatus> actStatuses;
    public readonly TypedIndexArray<int> relDrivingDates;
    public readonly Dictionary<int, int> trueRemFinishesForActivitiesAffectedByP6Bug = new();

    public ForwardPassOutput(int activityCount, int relationshipCount)
    {
        actRemEarlyStarts = new(new int[activityCount]);
        actRemEarlyFinishes = new(new int[activityCount]);
        actLogicalEarlyStarts = new(new int[activityCount]);
        actStatuses = new(new ActivityStatus[activityCount]);
        relDrivingDates = new(new int[relationshipCount]);
    }
}

/// <summary>Scratch for the ALAP finalization: the latest finish each activity's successors allow.</summary>
public sealed class ScheduleCalculationBuffers
{
    public readonly TypedIndexArray<int> alapLatestFinishes;

    public ScheduleCalculationBuffers(int activityCount)
    {
        alapLatestFinishes = new(new int[activityCount]);
    }
}

/// <summary>
/// What an impulse pass reads and writes: the per-activity flags of Engine.forwardPassSDARetainedLogic
/// and, after a Forward pass, the minimum distances until the next change.
/// </summary>
public sealed class ImpulseData
{
    public int minUntilNextPotentialIsShiftingChange;
    public int minUntilNextStartJump;
    public int minUntilNextFinishJump;
    public Dictionary<int, int> relatedToUnDone;
    public TypedIndexArray<bool> drivenByPrec;
    public TypedIndexArray<bool> datesChanged;
    public TypedIndexArray<bool> visited0;
    public TypedIndexArray<bool> logicalStartDriven;
    public HashSet<int> affectedActivities;
    public TypedIndexArray<bool> visited1;

    public ImpulseData(
        int minUntilNextPotentialIsShiftingChange,
        int minUntilNextStartJump,
        int minUntilNextFinishJump,
        Dictionary<int, int> relatedToUnDone,
        TypedIndexArray<bool> drivenByPrec,
        TypedIndexArray<bool> datesChanged,
        TypedIndexArray<bool> visited0,
        TypedIndexArray<bool> logicalStartDriven,
        HashSet<int> affectedActivities,
        TypedIndexArray<bool> visited1)
    {
        this.minUntilNextPotentialIsShiftingChange = minUntilNextPotentialIsShiftingChange;
        this.minUntilNextStartJump = minUntilNextStartJump;
        this.minUntilNextFinishJump = minUntilNextFinishJump;
        this.relatedToUnDone = relatedToUnDone;
        this.drivenByPrec = drivenByPrec;
        this.datesChanged = datesChanged;
        this.visited0 = visited0;
        this.logicalStartDriven = logicalStartDriven;
        this.affectedActivities = affectedActivities;
        this.visited1 = visited1;
    }
}

public static class Helpers
{
    /// <summary>
    /// The activity's entries of schedule.predecessors: from its predsOffset up to and including the
    /// first entry whose isFinal bit (27) is set.
    /// </summary>
    public static ArraySegment<RelationshipInputs> getActivityPredecessorRelationships<T>(ScheduleInputs<T> schedule, ActivityInputs activity)
    {
        var predecessors = schedule.predecessors.rawArrayUnsafe;
        int first = activity.predsOffset_activityType >> 3, last = first;
        while ((predecessors[last].exists_ignored_hasLag_unused_isFinal_relType_id & 0x08000000) == 0) ++last;
        return new ArraySegment<RelationshipInputs>(predecessors, first, last - first + 1);
    }
}
