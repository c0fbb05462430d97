using System;
using System.Collections.Generic;
using UtilFs.Collections;

namespace Primavera.Scheduling;

public static partial class Engine
{
    // Computes and stores each predecessor link's driving date, and returns the activity's logical
    // early start (the latest finish-to-start or start-to-start driving date, never before the data
    // date) and predsMaxLag (the latest driving date of any link, int.MinValue with none). Outside
    // Impulse.None, only links whose predecessor is set in updatedMask are recomputed; the others
    // keep the date of the previous pass.
    static (int predsLogicalEarlyStart, int predsMaxLag) computeLogicalDatesSDARetainedLogic<T>(
        Impulse impulse,
        TypedIndexArray<bool> updatedMask,
        TypedIndexArray<bool> logicalStartDriven,
        ScheduleInputs<T> schedule,
        ActivityInputs activity,
        ForwardPassOutput output)
    {
        var relDrivingDates = output.relDrivingDates.rawArrayUnsafe;
        int predsLogicalEarlyStart = schedule.dataDate, predsMaxLag = int.MinValue;
        foreach (var rel in Helpers.getActivityPredecessorRelationships<T>(schedule, activity))
        {
            var relFlags = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
            // Only relationships that exist and aren't ignored
            if ((relFlags & unchecked((int)0xC0000000)) != int.MinValue) continue;

            var relType = (RelationshipType)((relFlags >> 25) & 3);
            var relIndex = relFlags & 0x1FFFFFF;
            var predId = rel.relatedId;
            var pred = schedule.activities.rawArrayUnsafe[predId];
            if (impulse == Impulse.None || updatedMask.rawArrayUnsafe[predId])
            {
                // Finish links start from the predecessor's remaining finish; start links from its
                // remaining start, or its logical early start once it has started.
                var reference =
                    relType == RelationshipType.FinishToStart || relType == RelationshipType.FinishToFinish
                        ? output.actRemEarlyFinishes.rawArrayUnsafe[predId]
                        : pred.actualStart < Int32.MaxValue
                            ? output.actLogicalEarlyStarts.rawArrayUnsafe[predId]
                            : output.actRemEarlyStarts.rawArrayUnsafe[predId];
                var lag = schedule.remLags.rawArrayUnsafe[relIndex];
                var predCalendar = schedule.calendars.rawArrayUnsafe[pred.calendarId];
                relDrivingDates[relIndex] = lag == 0 ? reference : predCalendar.ToRealTimeStart(predCalendar.ToWorkingTime(reference) + lag);
            }

            var drivingDate = relDrivingDates[relIndex];
            predsMaxLag = Math.Max(predsMaxLag, drivingDate);
            if (relType == RelationshipType.FinishToStart
                || (relType == RelationshipType.StartToStart && !(schedule.ignoreRetainedLogicForStartToStart && pred.actualStart < Int32.MaxValue)))
            {
                predsLogicalEarlyStart = Math.Max(predsLogicalEarlyStart, drivingDate);
            }
        }

        output.actLogicalEarlyStarts.rawArrayUnsafe[activity.id] = predsLogicalEarlyStart;
        return (predsLogicalEarlyStart, predsMaxLag);
    }

    // Remaining early dates of an activity that isn't a finish milestone. A finished activity takes
    // its actual dates, each no later than the data date. Under retained logic the remaining work of
    // any other, started or not, starts at the logical early start and ends remainingDuration later,
    // but not before predsMaxLag.
    static (int earlyStart, int earlyFinish) computeOtherActivityEarlyDates(
        int dataDate,
        Dictionary<int, int> trueRemFinishesForActivitiesAffectedByP6Bug,
        ActivityInputs activity,
        int predsLogicalEarlyStart,
        int predsMaxLag,
        Calendars.ProcessedCalendar calendar,
        int remainingDuration,
        bool drivenByPred,
        System.IO.TextWriter trace)
    {
        if (activity.actualFinish < Int32.MaxValue)
        {
            return (Math.Min(dataDate, activity.actualStart), Math.Min(dataDate, activity.actualFinish));
        }

        var workingStart = calendar.ToWorkingTime(predsLogicalEarlyStart);
        var finish = calendar.ToRealTimeFinish(workingStart + remainingDuration);
        if (finish < predsMaxLag)
        {
            finish = predsMaxLag;
            workingStart = calendar.ToWorkingTime(finish) - remainingDuration;
        }
        return remainingDates(calendar, workingStart, finish, drivenByPred);
    }

    // Mandatory finish: the finish is the constraint date, not before the data date, and the start
    // remainingDuration before it, not before the data date either.
    static (int earlyStart, int earlyFinish) getEngineeredConstraintStartFinish(
        int dataDate,
        ActivityInputs activity,
        ActivityType activityType,
        Calendars.ProcessedCalendar calendar,
        int remainingDuration,
        bool drivenByPred,
        System.IO.TextWriter trace)
    {
        var finish = Math.Max(constraintDate(activity), dataDate);
        if (activityType == ActivityType.Milestone) return (finish, finish);

        var workingStart = Math.Max(calendar.ToWorkingTime(finish) - remainingDuration, calendar.ToWorkingTime(dataDate));
        return remainingDates(calendar, workingStart, Math.Max(finish, calendar.ToRealTimeFinish(workingStart + remainingDuration)), drivenByPred);
    }

    // StartOnOrAfter and FinishOnOrAfter: a constraint date later than the logical dates moves them.
    static (int earlyStart, int earlyFinish) general(
        int dataDate,
        ActivityInputs activity,
        ActivityType activityType,
        ActivityConstraintType constraintType,
        Calendars.ProcessedCalendar calendar,
        int remainingDuration,
        bool drivenByPred,
        int earlyStart,
        int earlyFinish,
        System.IO.TextWriter trace)
    {
        var date = constraintDate(activity);
        if (constraintType == ActivityConstraintType.StartOnOrAfter && Math.Max(date, dataDate) > earlyStart)
        {
            var workingStart = calendar.ToWorkingTime(Math.Max(date, dataDate));
            (earlyStart, earlyFinish) = remainingDates(calendar, workingStart, calendar.ToRealTimeFinish(workingStart + remainingDuration), drivenByPred);
        }
        else if (constraintType == ActivityConstraintType.FinishOnOrAfter && date > earlyFinish)
        {
            (earlyStart, earlyFinish) = remainingDates(calendar, calendar.ToWorkingTime(date) - remainingDuration, date, drivenByPred);
        }
        return activityType == ActivityType.Milestone ? (earlyFinish, earlyFinish) : (earlyStart, earlyFinish);
    }

    // Walks the active activities in reverse topological order. An ALAP activity that hasn't started
    // moves as late as the bounds its successors left in the buffer allow (the project finish when
    // it has none), never earlier than the forward pass put it. Each activity then bounds the
    // latest finish of its predecessors through its links.
    static void doALAPFinalizationSDARetainedLogic<T>(
        ScheduleInputs<T> schedule,
        bool cannotHaveImpulse,
        HashSet<int> affectedActivities,
        ScheduleCalculationBuffers buffers,
        ForwardPassOutput output)
    {
        var starts = output.actRemEarlyStarts.rawArrayUnsafe;
        var finishes = output.actRemEarlyFinishes.rawArrayUnsafe;
        var latestFinishes = buffers.alapLatestFinishes.rawArrayUnsafe;
        var ids = schedule.topoSortedActivityIds;
        for (int offset = schedule.activeActivityOffset; offset < ids.Length; ++offset) latestFinishes[ids[offset]] = Int32.MaxValue;

        int postALAPProjectFinish = 0;
        for (int offset = ids.Length - 1; offset >= schedule.activeActivityOffset; --offset)
        {
            var activity = schedule.activities.rawArrayUnsafe[ids[offset]];
            if ((activity.exists_activityConstraint & (1 << 31)) == 0) continue;

            var id = activity.id;
            var latestFinish = latestFinishes[id] == Int32.MaxValue ? output.projectFinish : latestFinishes[id];
            if (activity.isALAP && activity.actualStart == Int32.MaxValue && latestFinish > finishes[id])
            {
                var calendar = schedule.calendars.rawArrayUnsafe[activity.calendarId];
                var start = (ActivityType)(activity.predsOffset_activityType & 0b111) == ActivityType.Milestone
                    ? latestFinish
                    : calendar.ToRealTimeStart(calendar.ToWorkingTime(latestFinish) - activity.remainingDuration);
                (starts[id], finishes[id]) = (start, Math.Max(start, latestFinish));
                if (cannotHaveImpulse) affectedActivities.Add(id);
            }
            postALAPProjectFinish = Math.Max(postALAPProjectFinish, finishes[id]);

            foreach (var rel in Helpers.getActivityPredecessorRelationships<T>(schedule, activity))
            {
                var relFlags = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                if ((relFlags & unchecked((int)0xC0000000)) != int.MinValue) continue;

                var relType = (RelationshipType)((relFlags >> 25) & 3);
                var pred = schedule.activities.rawArrayUnsafe[rel.relatedId];
                var predCalendar = schedule.calendars.rawArrayUnsafe[pred.calendarId];
                // FS and SS links end at this activity's start, FF and SF at its finish. FS and FF
                // bound the predecessor's finish, SS and SF its start, which is turned into a finish.
                var latestWorking =
                    predCalendar.ToWorkingTime(relType == RelationshipType.FinishToStart || relType == RelationshipType.StartToStart ? starts[id] : finishes[id])
                    - schedule.remLags.rawArrayUnsafe[relFlags & 0x1FFFFFF];
                if (relType == RelationshipType.StartToStart || relType == RelationshipType.StartToFinish) latestWorking += pred.remainingDuration;
                latestFinishes[rel.relatedId] = Math.Min(latestFinishes[rel.relatedId], predCalendar.ToRealTimeFinish(latestWorking));
            }
        }

        output.postALAPProjectFinish = postALAPProjectFinish;
    }

    // A start driven by a predecessor maps its working time to the previous period's finish, any
    // other to the next period's start. The finish never falls before the start.
    static (int earlyStart, int earlyFinish) remainingDates(Calendars.ProcessedCalendar calendar, int workingStart, int finish, bool drivenByPred)
    {
        var start = drivenByPred ? calendar.ToRealTimeFinish(workingStart) : calendar.ToRealTimeStart(workingStart);
        return (start, Math.Max(start, finish));
    }

    static int constraintDate(ActivityInputs activity) => (activity.exists_activityConstraint & Int32.MaxValue) >> 3;
}
