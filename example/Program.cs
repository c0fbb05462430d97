// A small schedule on a Monday-to-Friday 08:00-17:00 calendar, computed by the library's forward
// pass, then recomputed as a forward impulse after the data date moves later.
using System;
using System.Collections.Generic;
using System.Linq;
using Primavera.Scheduling;
using UtilFs.Collections;
using static Primavera.Scheduling.RelationshipType;

// The library's convention for an absent date; it also fills the unset distances of the impulse
// data below.
const int None = int.MaxValue;
// Minutes from the Monday 00:00 origin: At(1, 8) is 1440 + 480 = 1920, Tuesday 08:00.
static int At(int day, int hour) => day * 1440 + hour * 60;
// The origin is a Monday 00:00, as is DateTime.MinValue.
static string Show(int t) => $"{DateTime.MinValue.AddMinutes(t):ddd dd HH:mm}";

// One (start, finish) pair per weekday, day 0 Monday to day 4 Friday, each 540 working minutes, so
// one working week holds 2700.
var calendar = new Calendars.ProcessedCalendar(Enumerable.Range(0, 5).Select(day => (At(day, 8), At(day, 17))).ToArray());
string[] names = { "Design", "Build", "Test", "Review", "Manual", "Handover" };
// Working minutes: Build takes three 540-minute days, Test one day, Review two hours and Manual
// four; Design and Handover take none.
int[] durations = { 0, 3 * 540, 540, 120, 240, 0 };
// Predecessor links (activity, predecessor, type, lag in working minutes); a link's index is its
// relationship index.
var links = new (int activity, int pred, RelationshipType type, int lag)[]
{
    (1, 0, FinishToStart, 0), (2, 1, StartToStart, 240), (3, 2, FinishToFinish, 60), (5, 3, FinishToStart, 0), (5, 4, FinishToStart, 0),
};

var activities = new ActivityInputs[names.Length];
var predecessors = new List<RelationshipInputs>();
for (int id = 0; id < names.Length; ++id)
{
    // int.MinValue sets only bit 31, so the activity exists with constraint date and type bits at
    // zero; the shift stores the offset of its first predecessor entry and leaves the type bits at
    // TaskDependent.
    activities[id] = new ActivityInputs
    {
        id = id, remainingDuration = durations[id], actualStart = None, actualFinish = None,
        exists_activityConstraint = int.MinValue, predsOffset_activityType = predecessors.Count << 3,
    };
    // This activity's link indices in link order; the last one gets the isFinal bit that ends the
    // engine's scan of its entries.
    var own = Enumerable.Range(0, links.Length).Where(i => links[i].activity == id).ToList();
    // An activity without predecessors points at an entry with only isFinal set.
    if (own.Count == 0) predecessors.Add(new RelationshipInputs { exists_ignored_hasLag_unused_isFinal_relType_id = 1 << 27 });
    foreach (var i in own)
    {
        // Bit 31 exists, bit 29 has lag, bit 27 isFinal, bits 25-26 the type, bits 0-24 the link
        // index; bit 30 stays clear so the engine doesn't skip the link. Test's link 2 becomes
        // int.MinValue | 1 << 29 | 1 << 27 | 1 << 25 | 2.
        var flags = int.MinValue | (links[i].lag != 0 ? 1 << 29 : 0) | (i == own[^1] ? 1 << 27 : 0) | (int)links[i].type << 25 | i;
        predecessors.Add(new RelationshipInputs { exists_ignored_hasLag_unused_isFinal_relType_id = flags, relatedId = links[i].pred });
    }
}
(activities[0].actualStart, activities[0].actualFinish) = (At(0, 8), At(1, 12));
// Build has started but has no actual finish, so it is in progress at the data date.
activities[1].actualStart = At(1, 13);
// Manual has no predecessors; only its link to Handover bounds how late ALAP finalization may move
// it.
activities[4].isALAP = true;
// The low three bits are zero after the offset shift, so OR-ing sets the type to Milestone.
activities[5].predsOffset_activityType |= (int)ActivityType.Milestone;

// Wednesday 08:00. Every link's predecessor has a lower id, so the identity order is topological;
// activeActivityOffset keeps its default 0, so every activity is active.
var schedule = new ScheduleInputs<UnifiedCalendarVersion>
{
    dataDate = At(2, 8),
    topoSortedActivityIds = Enumerable.Range(0, names.Length).ToArray(),
    activities = new(activities),
    calendars = new(new[] { calendar }),
    remLags = new(links.Select(link => link.lag).ToArray()),
    predecessors = new(predecessors.ToArray()),
};
// One slot per activity for the dates and statuses, one per link for relDrivingDates.
var output = new ForwardPassOutput(names.Length, links.Length);
var buffers = new ScheduleCalculationBuffers(names.Length);
var empty = TypedIndexArray<bool>.Empty;
// Distances set to none and every flag array empty or null.
var noImpulse = new ImpulseData(None, None, None, null, empty, empty, empty, empty, null, empty);

// Under Impulse.None the link logic recomputes every link's driving date.
Engine.forwardPassSDARetainedLogic(true, schedule, buffers, output, Impulse.None, noImpulse);
Console.WriteLine($"Data date {Show(schedule.dataDate)}");
for (int id = 0; id < names.Length; ++id)
{
    Console.WriteLine($"  {names[id],-9} {Show(output.actRemEarlyStarts.rawArrayUnsafe[id])} - {Show(output.actRemEarlyFinishes.rawArrayUnsafe[id])}  {output.actStatuses.rawArrayUnsafe[id]}");
}
Console.WriteLine($"  Project finish {Show(output.projectFinish)}, after ALAP {Show(output.postALAPProjectFinish)}");

// The data date moves later; a forward impulse tells which activities drive their successors.
schedule.dataDate = At(2, 12);
// Build, the in-progress activity, maps to 0, which in the engine tests lets it drive. The four
// flag arrays need one slot per activity.
var impulse = new ImpulseData(None, None, None, new Dictionary<int, int> { [1] = 0 }, empty,
    new(new bool[names.Length]), new(new bool[names.Length]), new(new bool[names.Length]), new HashSet<int>(), new(new bool[names.Length]));
// The same output goes back in: under Forward, links whose predecessor isn't marked as updated
// keep the driving dates the first pass stored.
Engine.forwardPassSDARetainedLogic(true, schedule, buffers, output, Impulse.Forward, impulse);
Console.WriteLine($"Data date {Show(schedule.dataDate)}, forward impulse");
// Names whose visited1 flag the forward pass set.
Console.WriteLine($"  Driving: {string.Join(", ", names.Where((_, id) => impulse.visited1.rawArrayUnsafe[id]))}");
Console.WriteLine($"  Minutes until the next driving change {impulse.minUntilNextPotentialIsShiftingChange}, start jump {impulse.minUntilNextStartJump}, finish jump {impulse.minUntilNextFinishJump}");
