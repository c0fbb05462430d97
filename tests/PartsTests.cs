/*
 * Tests three separate parts: the dispose callbacks of cached schedule entries, the SQLite
 * migration sets, and the index vectors used by the vector lookup. Each test builds its own
 * objects, and the migration test uses a fresh temporary database file, so no state is shared
 * between tests.
 */
using System;
using System.IO;
using System.Numerics;
using Da;
using Lookup.Vectors;
using Microsoft.Data.Sqlite;
using Microsoft.FSharp.Core;
using ProgramFsharp;
using Xunit;

namespace Da.Tests;

public class PartsTests
{
    [Fact]
    public void DisposingACacheEntryCallsOnDisposeOnceWithIt()
    {
        var entry = new DelayCalculation.CachedScheduleInputsAndOutputs();
        var outputs = new DelayCalculation.CachedScheduleOutputs();
        var disposed = new System.Collections.Generic.List<object>();
        // Each callback records the object it was given; an F# function returning unit is
        // completed from C# by returning null.
        entry.onDispose = FSharpFunc<DelayCalculation.CachedScheduleInputsAndOutputs, Unit>.FromConverter(e => { disposed.Add(e); return null; });
        outputs.onDispose = FSharpFunc<DelayCalculation.CachedScheduleOutputs, Unit>.FromConverter(e => { disposed.Add(e); return null; });

        using (entry) { }
        using (outputs) { }

        // The list order shows that entry was disposed before outputs, and that each callback ran
        // once with its own object.
        Assert.Equal(new object[] { entry, outputs }, disposed);
    }

    [Theory]
    [InlineData("settings", "dataset_settings")]
    [InlineData("schedule_snapshots", "parsed_schedules", "simulations")]
    public void EachMigrationSetCreatesItsTablesOnce(params string[] tables)
    {
        // The first table name picks the migration set: "settings" selects the settings
        // migrations, and anything else selects the schedule cache migrations.
        var migrations = tables[0] == "settings" ? Database.settingsMigrations : Database.scheduleCacheMigrations;
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sqlite");
        // Pooling is off so that no pooled connection still holds the file when the finally block
        // deletes it.
        var connectionString = $"Data Source={path};Pooling=False";
        try
        {
            // The first run applies one script and the second finds none left, so running a
            // migration set again is harmless.
            Assert.Single(Database.migrate(connectionString, migrations).Scripts);
            Assert.Empty(Database.migrate(connectionString, migrations).Scripts);

            using var connection = new SqliteConnection(connectionString);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = $name";
            // One parameter object is reused across the loop, and only its value changes per
            // table.
            var name = command.Parameters.Add("$name", SqliteType.Text);
            foreach (var table in tables)
            {
                name.Value = table;
                Assert.Equal(1L, command.ExecuteScalar());
            }
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void IndexVectorsHoldOneIndexPerLane()
    {
        for (int lane = 0; lane < Vector<int>.Count; ++lane)
        {
            // Vector<int>.Count depends on the hardware; with 8 lanes, for example, lane 3 must
            // hold 3 and -3.
            Assert.Equal(lane, VectorLookup.AscendingIndexVector[lane]);
            Assert.Equal(-lane, VectorLookup.NegatedIndexVector[lane]);
        }
    }
}
