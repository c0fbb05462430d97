/*
 * Runs one forward scheduling pass: for each active activity, in the order of the
 * topoSortedActivityIds array, it computes early start and finish from its predecessors, calendar
 * and constraints, and writes remaining dates, statuses and project finish into the output
 * buffers. An Impulse mode picks which impulseData arrays take part. In Forward mode the pass also
 * measures, for each relationship, how far the activity is from being driven by it, and records
 * per-activity driving flags and the smallest distances to the next change. Two local functions
 * compute those distances and read the output arrays the loop has already filled for predecessors.
 */
using System;
using UtilFs.Collections;

namespace Primavera.Scheduling;

public static partial class Engine
{
    /// <summary>
    /// Values read back from output arrays for a predecessor are only this pass's values if that
    /// predecessor comes earlier in topoSortedActivityIds than its successors. ALAP finalization
    /// runs after the loop only when finalizeALAPs is true.
    /// </summary>
    public static void forwardPassSDARetainedLogic<T>(
        bool finalizeALAPs,
        ScheduleInputs<T> schedule,
        ScheduleCalculationBuffers buffers,
        ForwardPassOutput output,
        Impulse impulse,
        ImpulseData impulseData)
    {
        var dataDate = schedule.dataDate;
        output.inputDataDate = dataDate;

        var overallActRemEarlyStarts = output.actRemEarlyStarts;
        var overallActRemEarlyFinishes = output.actRemEarlyFinishes;
        var overallActStatuses = output.actStatuses;
        var relDrivingDates = output.relDrivingDates;
        var actLogicalEarlyStarts = output.actLogicalEarlyStarts;
        var remLags = schedule.remLags;
        var trueRemFinishesForActivitiesAffectedByP6Bug = output.trueRemFinishesForActivitiesAffectedByP6Bug;

        // Entries from an earlier call are dropped; the map is passed to
        // computeOtherActivityEarlyDates and later looked up by activity id.
        trueRemFinishesForActivitiesAffectedByP6Bug.Clear();
        // Only Forward mode clears and uses the affected-activity collection; the other modes bind
        // it to null.
        if (impulse == Impulse.Forward) impulseData.affectedActivities.Clear();
        // None binds empty arrays and disables both impulse branches. Backward sets
        // alwaysHasImpulse and reads drivenByPrec, which is also the update mask. Forward sets
        // cannotHaveImpulse and binds the arrays this pass writes; visited1 serves as both the
        // driving flags and the update mask.
        var (alwaysHasImpulse, cannotHaveImpulse, drivenByPrec, relatedToUnDone, datesChanged, visited0, logicalStartDriven, (visited1, affectedActivities, updatedMask)) =
            impulse switch
            {
                Impulse.None =>
                    (
                        false,
                        false,
                        TypedIndexArray<bool>.Empty,
                        null,
                        TypedIndexArray<bool>.Empty,
                        TypedIndexArray<bool>.Empty,
                        TypedIndexArray<bool>.Empty,
                        (TypedIndexArray<bool>.Empty, null, TypedIndexArray<bool>.Empty)
                    ),
                Impulse.Backward =>
                    (
                        true,
                        false,
                        impulseData.drivenByPrec,
                        null,
                        TypedIndexArray<bool>.Empty,
                        TypedIndexArray<bool>.Empty,
                        impulseData.logicalStartDriven,
                        (TypedIndexArray<bool>.Empty, null, impulseData.drivenByPrec)
                    ),
                Impulse.Forward =>
                    (
                        false,
                        true,
                        TypedIndexArray<bool>.Empty,
                        impulseData.relatedToUnDone,
                        impulseData.datesChanged,
                        impulseData.visited0,
                        impulseData.logicalStartDriven,
                        (impulseData.visited1, impulseData.affectedActivities, impulseData.visited1)
                    ),
                _ => throw new Exception("impossible")
            };

        // These three minima stay int.MaxValue unless some activity or relationship gives a
        // distance; they are stored into impulseData only in Forward mode.
        int minUntilNextPotentialIsShiftingChange = int.MaxValue;
        int minUntilNextStartJump = int.MaxValue;
        int minUntilNextFinishJump = int.MaxValue;

        // Starts at zero, so with no active activity the project finish is 0.
        int projectFinish = 0;
        for (int offset = schedule.activeActivityOffset, last = schedule.topoSortedActivityIds.Length - 1; offset <= last; ++offset)
        {
            // The loop index is a position in the sorted order, not an activity id.
            var activity = schedule.activities.rawArrayUnsafe[schedule.topoSortedActivityIds[offset]];

            // Don't process if activity doesn't exist
            if ((activity.exists_activityConstraint & (1 << 31)) == 0) continue;

            // Returns the predecessors' logical early start and the latest date their
            // relationships with lags impose; both feed the date computation below.
            var (predsLogicalEarlyStart, predsMaxLag) = computeLogicalDatesSDARetainedLogic<T>(impulse, updatedMask, logicalStartDriven, schedule, activity, output);

            var activityType = (ActivityType)(activity.predsOffset_activityType & 0b111);
            var constraintType = (ActivityConstraintType)(activity.exists_activityConstraint & 0b111);
            var calendar = schedule.calendars.rawArrayUnsafe[activity.calendarId];
            var remainingDuration = activity.remainingDuration;
            // Only Backward mode reads drivenByPrec; otherwise this is false without an array
            // lookup.
            bool drivenByPred = alwaysHasImpulse && drivenByPrec.rawArrayUnsafe[activity.id];

            int earlyStartBeforeConstraints, earlyFinishBeforeConstraints;
            if (activityType == ActivityType.Milestone)
            {
                // A finished milestone takes its actual finish, capped at the data date, but no
                // earlier than predsMaxLag. For example, with dataDate 100, actualFinish 80 and
                // predsMaxLag 90 the date is 90. An unfinished one starts from the later of
                // predsMaxLag and the data date, shifted by the calendar.
                var milestoneDate =
                    activity.actualFinish < Int32.MaxValue
                        ? Math.Max(predsMaxLag, Math.Min(dataDate, activity.actualFinish))
                        : calendar.ShiftToNextStartOrFinish(Math.Max(predsMaxLag, dataDate));
                (earlyStartBeforeConstraints, earlyFinishBeforeConstraints) = (milestoneDate, milestoneDate);
            }
            else
            {
                (earlyStartBeforeConstraints, earlyFinishBeforeConstraints) = computeOtherActivityEarlyDates(
                    dataDate, trueRemFinishesForActivitiesAffectedByP6Bug, activity, predsLogicalEarlyStart, predsMaxLag, calendar, remainingDuration, drivenByPred, null
                );
            }

            int earlyStart, earlyFinish;
            {
                // When the 0b100 flag is clear, the constraint is not applied and the
                // pre-constraint dates are used.
                if ((activity.hasSuspension_hasExternalEarlyStart_isConstrained & 0b100) != 0)
                {
                    // An activity with an actual start ignores a non-mandatory constraint;
                    // mandatory ones still apply.
                    var isMandatoryConstraint = constraintType == ActivityConstraintType.MandatoryStart || constraintType == ActivityConstraintType.MandatoryFinish;
                  
                    // If activity is ongoing:
                    if (activity.actualStart < Int32.MaxValue && !isMandatoryConstraint)
                    {
                        (earlyStart, earlyFinish) = (earlyStartBeforeConstraints, earlyFinishBeforeConstraints);
                    }
                    else
                    {
                        // if activity isn't ongoing or its constraint is mandatory,
                        // apply the constraint to _remaining duration_
                        if (constraintType == ActivityConstraintType.MandatoryStart)
                        {
                            // The constraint date sits above the three type bits, after the sign
                            // bit is masked off.
                            var constraintDate = (activity.exists_activityConstraint & Int32.MaxValue) >> 3;
                            // The constraint never places the start before the data date.
                            var workingStart = calendar.ToWorkingTime(Math.Max(constraintDate, dataDate));
                            // When Backward mode marks the activity as driven by a predecessor,
                            // the start takes the finish form of the same working instant.
                            earlyStart = drivenByPred ? calendar.ToRealTimeFinish(workingStart) : calendar.ToRealTimeStart(workingStart);
                            // The finish is never earlier than the start, even with zero remaining
                            // duration.
                            earlyFinish = Math.Max(earlyStart, calendar.ToRealTimeFinish(workingStart + remainingDuration));
                        }
                        else if (constraintType == ActivityConstraintType.MandatoryFinish)
                        {
                            (earlyStart, earlyFinish) = getEngineeredConstraintStartFinish(dataDate, activity, activityType, calendar, remainingDuration, drivenByPred, null);
                        }
                        else
                        {
                            (earlyStart, earlyFinish) = general(dataDate, activity, activityType, constraintType, calendar, remainingDuration, drivenByPred, earlyStartBeforeConstraints, earlyFinishBeforeConstraints, null);
                        }
                        if (isMandatoryConstraint) {
                            // A mandatory constraint clears the logical early start by setting it
                            // to the Int32.MaxValue sentinel.
                            actLogicalEarlyStarts.rawArrayUnsafe[activity.id] = Int32.MaxValue;
                            if (activity.actualFinish < Int32.MaxValue) {
                                // A finished activity keeps its actuals, each capped at the data
                                // date.
                                earlyStart = dataDate < activity.actualStart ? dataDate : activity.actualStart;
                                earlyFinish = dataDate < activity.actualFinish ? dataDate : activity.actualFinish;
                            }
                        }
                    }
                } 
                else
                {
                    (earlyStart, earlyFinish) = (earlyStartBeforeConstraints, earlyFinishBeforeConstraints);
                }
            }

            // Compute remaining dates
            int remEarlyStart, remEarlyFinish;
            // Forward-mode only: distance tracking, per-activity flags and finish normalization.
            if (cannotHaveImpulse)
            {
                // An activity may move only when it is unfinished and either unstarted or has a
                // zero relatedToUnDone entry.
                bool canReschedule =
                    activity.actualFinish >= Int32.MaxValue
                    && (activity.actualStart >= Int32.MaxValue || relatedToUnDone[activity.id] == 0);

                // The same 0b100 flag combined with a mandatory type means predecessor logic is
                // not measured and every distance stays int.MaxValue.
                bool followsLogic =
                    (activity.hasSuspension_hasExternalEarlyStart_isConstrained & 0b100) == 0
                    || !(constraintType == ActivityConstraintType.MandatoryStart || constraintType == ActivityConstraintType.MandatoryFinish);

                bool atDataDate = earlyStart == dataDate && canReschedule;

                // Each distance is the minimum over the relevant predecessors; zero means that
                // group of relationships drives the activity.
                int untilLogicalStart = int.MaxValue;
                int untilStartDriven = int.MaxValue;
                int untilFinishDriven = int.MaxValue;

                var predecessors = Helpers.getActivityPredecessorRelationships<T>(schedule, activity);

                if (followsLogic)
                {
                    // The finish-side relationships measure against the stored true remaining
                    // finish when the early-date computation recorded one for this activity.
                    var finishReference =
                        trueRemFinishesForActivitiesAffectedByP6Bug.TryGetValue(activity.id, out var trueRemFinish)
                            ? trueRemFinish
                            : earlyFinish;

                    foreach (var rel in predecessors)
                    {
                        var relFlags = rel.exists_ignored_hasLag_unused_isFinal_relType_id;

                        // Only relationships that exist and aren't ignored
                        if ((relFlags & unchecked((int)0xC0000000)) != int.MinValue) continue;

                        // The relationship type is a two-bit field at bit 25; the low 25 bits
                        // index the per-relationship arrays.
                        var relType = (RelationshipType)((relFlags >> 25) & 3);
                        var predId = rel.relatedId;
                        // visited1 was set when the predecessor was processed earlier in this
                        // loop.
                        bool predDrives = visited1.rawArrayUnsafe[predId];
                        var relIndex = relFlags & 0x1FFFFFF;
                        var drivingDate = relDrivingDates.rawArrayUnsafe[relIndex];
                        var pred = schedule.activities.rawArrayUnsafe[predId];
                        var predCalendar = schedule.calendars.rawArrayUnsafe[pred.calendarId];
                        if (drivingDate < 0) throw new Exception("fix");

                        // Finish-to-start and start-to-start also measure the distance to the
                        // logical early start; the finish-side ones pass int.MinValue so that
                        // distance comes back as int.MaxValue.
                        var (relDriving, relUntilTarget, relUntilLogicalStart) = relType switch
                        {
                            RelationshipType.FinishToStart =>
                                distancesFromPredecessorFinish(predDrives, pred, predCalendar, predId, relIndex, drivingDate, earlyStart, predsLogicalEarlyStart),

                            RelationshipType.StartToStart =>
                                schedule.ignoreRetainedLogicForStartToStart && pred.actualStart < Int32.MaxValue
                                    ? (false, int.MaxValue, int.MaxValue)
                                    : distancesFromPredecessorStart(predDrives, pred, predCalendar, predId, relIndex, drivingDate, earlyStart, predsLogicalEarlyStart),

                            RelationshipType.FinishToFinish =>
                                distancesFromPredecessorFinish(predDrives, pred, predCalendar, predId, relIndex, drivingDate, finishReference, int.MinValue),

                            _ =>
                                distancesFromPredecessorStart(predDrives, pred, predCalendar, predId, relIndex, drivingDate, finishReference, int.MinValue)
                        };

                        // A driving relationship with the 0x20000000 bit set records how soon the
                        // predecessor's calendar reaches non-working time: a positive lag feeds
                        // the finish-jump minimum and a negative one the start-jump minimum.
                        if ((relFlags & 0x20000000) != 0 && relDriving)
                        {
                            var lag = remLags.rawArrayUnsafe[relIndex];
                            if (lag > 0)
                            {
                                minUntilNextFinishJump = Math.Min(minUntilNextFinishJump, predCalendar.GetRealTimeDistanceToNextNonworkingPeriod(drivingDate));
                            }
                            else if (lag < 0)
                            {
                                minUntilNextStartJump = Math.Min(minUntilNextStartJump,
                                    drivingDate >= 0
                                        ? predCalendar.GetRealTimeDistanceToNextNonworkingPeriod(drivingDate)
                                        : predCalendar.GetRealTimeDistanceToNextNonworkingPeriodForNegative(drivingDate));
                            }
                        }

                        // Start-side relationships feed the start and logical-start distances;
                        // finish-side ones feed the finish distance.
                        if (relType == RelationshipType.FinishToStart || relType == RelationshipType.StartToStart)
                        {
                            untilStartDriven = Math.Min(untilStartDriven, relUntilTarget);
                            untilLogicalStart = Math.Min(untilLogicalStart, relUntilLogicalStart);
                        }
                        else
                        {
                            untilFinishDriven = Math.Min(untilFinishDriven, relUntilTarget);
                        }
                    }
                }

                // The comparison uses the remaining dates still stored from before this pass, so
                // it must run before they are overwritten below. The dates count as changed when
                // any distance is zero, or either early date is later than the stored one.
                bool changed =
                    !(untilStartDriven != 0 && untilFinishDriven != 0 && earlyStart <= overallActRemEarlyStarts.rawArrayUnsafe[activity.id])
                    || earlyFinish > overallActRemEarlyFinishes.rawArrayUnsafe[activity.id];

                int newStart = earlyStart, newFinish = earlyFinish;
                // Only an unfinished activity that is driven, or sits at the data date and can
                // move, has its finish re-expressed as the real-time start of the same working
                // instant; a milestone's start follows it.
                if (activity.actualFinish >= Int32.MaxValue && (untilStartDriven == 0 || untilFinishDriven == 0 || atDataDate))
                {
                    newFinish = calendar.ToRealTimeStart(calendar.ToWorkingTimeUnsafe(earlyFinish));
                    if (activityType == ActivityType.Milestone) newStart = newFinish;
                }

                // The finish moved: recompute how far the finish is from being driven
                if (earlyFinish != newFinish)
                {
                    // When normalization moved the finish, the finish distances must be remeasured
                    // against the new date; untilLogicalStart is kept.
                    atDataDate = newStart == dataDate && canReschedule;
                    untilFinishDriven = int.MaxValue;
                    bool isMilestone = activityType == ActivityType.Milestone;
                    // For a milestone, start and finish are one date, so every relationship is
                    // remeasured and collected into untilFinishDriven.
                    if (isMilestone) untilStartDriven = int.MaxValue;

                    if (followsLogic)
                    {
                        foreach (var rel in predecessors)
                        {
                            var relFlags = rel.exists_ignored_hasLag_unused_isFinal_relType_id;
                            if ((relFlags & unchecked((int)0xC0000000)) != int.MinValue) continue;

                            var relType = (RelationshipType)((relFlags >> 25) & 3);
                            // A non-milestone only remeasures finish-to-finish and start-to-finish
                            // relationships.
                            if (!isMilestone && (relType == RelationshipType.FinishToStart || relType == RelationshipType.StartToStart)) continue;

                            var predId = rel.relatedId;
                            var pred = schedule.activities.rawArrayUnsafe[predId];
                            var predCalendar = schedule.calendars.rawArrayUnsafe[pred.calendarId];
                            var relIndex = relFlags & 0x1FFFFFF;
                            var drivingDate = relDrivingDates.rawArrayUnsafe[relIndex];
                            if (drivingDate < 0) throw new Exception("fix");

                            // Finish-based types measure from the predecessor's finish and the
                            // others from its start, each against newFinish.
                            var distance =
                                relType == RelationshipType.FinishToStart || relType == RelationshipType.FinishToFinish
                                    ? distancesFromPredecessorFinish(visited1.rawArrayUnsafe[predId], pred, predCalendar, predId, relIndex, drivingDate, newFinish, int.MinValue).untilTarget
                                    : distancesFromPredecessorStart(visited1.rawArrayUnsafe[predId], pred, predCalendar, predId, relIndex, drivingDate, newFinish, int.MinValue).untilTarget;

                            untilFinishDriven = Math.Min(untilFinishDriven, distance);
                        }
                    }
                }

                var untilDriven = Math.Min(untilStartDriven, untilFinishDriven);
                // An activity drives its successors when some relationship drives it at distance
                // zero or it can move and sits at the data date.
                bool drives = untilDriven == 0 || atDataDate;
                bool logicalStartIsDriven = untilLogicalStart == 0;

                datesChanged.rawArrayUnsafe[activity.id] = changed;
                // visited1 holds the driving flag that successors read later in this loop;
                // visited0 holds only the zero-distance part.
                visited1.rawArrayUnsafe[activity.id] = drives;
                visited0.rawArrayUnsafe[activity.id] = untilDriven == 0;
                logicalStartDriven.rawArrayUnsafe[activity.id] = logicalStartIsDriven;

                // Zero distances are already in effect, so only non-zero ones count toward the
                // next change. For example, untilDriven 0 and untilLogicalStart 30 give 30.
                minUntilNextPotentialIsShiftingChange = Math.Min(
                    minUntilNextPotentialIsShiftingChange,
                    Math.Min(
                        untilDriven == 0 ? int.MaxValue : untilDriven,
                        untilLogicalStart == 0 ? int.MaxValue : untilLogicalStart));

                // A started activity whose logical start is driven also records how far its
                // logical start is from non-working time, if that distance is positive.
                if (logicalStartIsDriven && activity.actualStart < Int32.MaxValue)
                {
                    var untilNonworking = calendar.GetRealTimeDistanceToNextNonworkingPeriod(predsLogicalEarlyStart);
                    if (untilNonworking > 0)
                        minUntilNextPotentialIsShiftingChange = Math.Min(minUntilNextPotentialIsShiftingChange, untilNonworking);
                }

                // For a driving, unfinished activity, the start jump is skipped for a Milestone
                // and the finish jump for a StartMilestone.
                if (drives && activity.actualFinish >= Int32.MaxValue)
                {
                    if (activityType != ActivityType.Milestone)
                        minUntilNextStartJump = Math.Min(minUntilNextStartJump, calendar.GetRealTimeDistanceToNextNonworkingPeriod(newStart));

                    if (activityType != ActivityType.StartMilestone)
                        minUntilNextFinishJump = Math.Min(minUntilNextFinishJump, calendar.GetRealTimeDistanceToNextNonworkingPeriod(newFinish));
                }

                (remEarlyStart, remEarlyFinish) = (newStart, newFinish);
            }
            else
            {
                (remEarlyStart, remEarlyFinish) = (earlyStart, earlyFinish);
            }

            // Update backward passable entities
            overallActRemEarlyStarts.rawArrayUnsafe[activity.id] = remEarlyStart;
            // These stored dates are what later activities and the next call's change test read.
            overallActRemEarlyFinishes.rawArrayUnsafe[activity.id] = remEarlyFinish;

            // Status depends only on the Int32.MaxValue sentinels: an actual finish means
            // Finished, otherwise an actual start means InProgress.
            overallActStatuses.rawArrayUnsafe[activity.id] =
                activity.actualFinish < Int32.MaxValue
                    ? ActivityStatus.Finished
                    : (activity.actualStart < Int32.MaxValue ? ActivityStatus.InProgress : ActivityStatus.NotStarted);

            // The project finish is the latest remaining early finish among processed activities.
            projectFinish = Math.Max(projectFinish, remEarlyFinish);
        }

        output.projectFinish = projectFinish;

        if (finalizeALAPs)
        {
            // The affected-activity collection is null here unless the mode is Forward.
            doALAPFinalizationSDARetainedLogic<T>(
                schedule,
                cannotHaveImpulse,
                affectedActivities,
                buffers,
                output
            );
        }
        else
        {
            // With no ALAP step, the post-ALAP finish equals the plain project finish.
            output.postALAPProjectFinish = output.projectFinish;
        }

        if (cannotHaveImpulse)
        {
            // Values still at int.MaxValue mean no distance was found in this pass.
            impulseData.minUntilNextPotentialIsShiftingChange = minUntilNextPotentialIsShiftingChange;
            impulseData.minUntilNextStartJump = minUntilNextStartJump;
            impulseData.minUntilNextFinishJump = minUntilNextFinishJump;
        }

        // Distances measured from a predecessor's finish (finish-to-start, finish-to-finish).
        // A logical start of int.MinValue means it isn't measured.
        (bool driving, int untilTarget, int untilLogicalStart) distancesFromPredecessorFinish(
            bool predDrives, ActivityInputs pred, Calendars.ProcessedCalendar predCalendar, int predId, int relIndex, int drivingDate, int target, int logicalStart)
        {
            // A predecessor that does not drive contributes no distance, reported as int.MaxValue.
            if (!predDrives) return (false, int.MaxValue, int.MaxValue);

            // A finished predecessor is measured from its driving date; with a lag, the offset
            // says how far the lag's start lies from the predecessor's remaining early finish.
            if (pred.actualFinish < int.MaxValue)
            {
                var lag = remLags.rawArrayUnsafe[relIndex];
                if (lag != 0)
                {
                    var predRemEarlyFinish = overallActRemEarlyFinishes.rawArrayUnsafe[predId];
                    // The driving date is moved back by the lag in working time and converted to a
                    // real-time start; the relationship drives only when that offset is zero.
                    var lagOffset = predCalendar.ToRealTimeStart(predCalendar.ToWorkingTime(drivingDate) - lag) - predRemEarlyFinish;
                    return (
                        lagOffset == 0,
                        lagOffset + predCalendar.GetWorkingMinutesBetween(drivingDate, target),
                        logicalStart == int.MinValue ? int.MaxValue : lagOffset + predCalendar.GetWorkingMinutesBetween(drivingDate, logicalStart));
                }

                // Without a lag, distances are raw real-time differences. For example, drivingDate
                // 500 and target 560 give 60.
                return (
                    true,
                    target - drivingDate,
                    logicalStart == int.MinValue ? int.MaxValue : logicalStart - drivingDate);
            }

            // For an unfinished predecessor, distances are working minutes on the predecessor's
            // calendar.
            return (
                true,
                predCalendar.GetWorkingMinutesBetween(drivingDate, target),
                logicalStart == int.MinValue ? int.MaxValue : predCalendar.GetWorkingMinutesBetween(drivingDate, logicalStart));
        }

        // Distances measured from a predecessor's start (start-to-start, start-to-finish).
        // A logical start of int.MinValue means it isn't measured.
        (bool driving, int untilTarget, int untilLogicalStart) distancesFromPredecessorStart(
            bool predDrives, ActivityInputs pred, Calendars.ProcessedCalendar predCalendar, int predId, int relIndex, int drivingDate, int target, int logicalStart)
        {
            // A started predecessor is measured from its logical early start, and drives only when
            // its logical start was marked driven, regardless of predDrives.
            if (pred.actualStart < int.MaxValue)
            {
                // Called only in Forward mode, where logicalStartDriven and actLogicalEarlyStarts
                // hold this pass's predecessor values.
                if (!logicalStartDriven.rawArrayUnsafe[predId]) return (false, int.MaxValue, int.MaxValue);

                var predLogicalStart = actLogicalEarlyStarts.rawArrayUnsafe[predId];
                var lag = remLags.rawArrayUnsafe[relIndex];
                if (lag != 0)
                {
                    // Same lag offset as the finish case, but relative to the predecessor's
                    // logical early start.
                    var lagOffset = predCalendar.ToRealTimeStart(predCalendar.ToWorkingTime(drivingDate) - lag) - predLogicalStart;
                    return (
                        lagOffset == 0,
                        lagOffset + predCalendar.GetWorkingMinutesBetween(drivingDate, target),
                        logicalStart == int.MinValue ? int.MaxValue : lagOffset + predCalendar.GetWorkingMinutesBetween(drivingDate, logicalStart));
                }

                return (
                    true,
                    target - predLogicalStart,
                    logicalStart == int.MinValue ? int.MaxValue : logicalStart - predLogicalStart);
            }

            // An unstarted predecessor counts only when it drives, and is then measured in working
            // minutes on its own calendar.
            if (!predDrives) return (false, int.MaxValue, int.MaxValue);

            return (
                true,
                predCalendar.GetWorkingMinutesBetween(drivingDate, target),
                logicalStart == int.MinValue ? int.MaxValue : predCalendar.GetWorkingMinutesBetween(drivingDate, logicalStart));
        }
    }
}
