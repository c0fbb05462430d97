/*
 * Holds the SQL migration scripts for two SQLite databases, one for global and per-dataset
 * settings and one for a schedule cache, and a helper that applies one set through DbUp. Both sets
 * name their script "migration1.sql". DbUp records applied scripts by name, so each set needs its
 * own database.
 */
using DbUp.Engine;

#nullable enable

namespace ProgramFsharp
{
    static class Database
    {
        readonly internal static SqlScript[] settingsMigrations;
        readonly internal static SqlScript[] scheduleCacheMigrations;
        static Database()
        {
            settingsMigrations = new SqlScript[] { new SqlScript("migration1.sql", "\r\nCREATE TABLE settings(\r\n    name TEXT PRIMARY KEY,\r\n    value TEXT\r\n);\r\n\r\nCREATE TABLE dataset_settings(\r\n    dataset_id TEXT NOT NULL,\r\n    name TEXT NOT NULL,\r\n    value TEXT,\r\n    PRIMARY KEY(dataset_id, name)\r\n);\r\n") };
            // A snapshot is found by file size, last-modified time, checksum and project id.
            // Parsed schedules and simulations include data_version in their keys, so data stored
            // under another version is a separate row. The data_version and last_read indexes let
            // queries filter or sort on those columns.
            scheduleCacheMigrations = new SqlScript[] { new SqlScript("migration1.sql", "\r\nCREATE TABLE schedule_snapshots(\r\n    file_size INTEGER NOT NULL,\r\n    file_last_modified TEXT NOT NULL,\r\n    file_checksum BLOB NOT NULL,\r\n    project_xer_id INTEGER NOT NULL,\r\n    snapshot_id TEXT,\r\n    PRIMARY KEY(file_size, file_last_modified, file_checksum, project_xer_id)\r\n);\r\n\r\nCREATE TABLE parsed_schedules(\r\n    snapshot_id TEXT NOT NULL,\r\n    data_version INTEGER NOT NULL,\r\n    data_size INTEGER NOT NULL,\r\n    data_path TEXT NOT NULL,\r\n    last_read TEXT,\r\n    PRIMARY KEY(snapshot_id, data_version)\r\n);\r\n\r\nCREATE INDEX parsed_schedules_data_version_idx ON parsed_schedules(data_version);\r\nCREATE INDEX parsed_schedules_last_read_idx ON parsed_schedules(last_read);\r\n\r\nCREATE TABLE simulations(\r\n    snapshot_before_id TEXT NOT NULL,\r\n    snapshot_after_id TEXT NOT NULL,\r\n    data_version INTEGER NOT NULL,\r\n    sim_params BLOB NOT NULL,\r\n    data_size INTEGER NOT NULL,\r\n    data_path TEXT NOT NULL,\r\n    last_read TEXT,\r\n    PRIMARY KEY(snapshot_before_id, snapshot_after_id, data_version, sim_params)\r\n);\r\n\r\nCREATE INDEX simulations_data_version_idx ON simulations(data_version);\r\nCREATE INDEX simulations_last_read_idx ON simulations(last_read);\r\n") };
        }

        /// <summary>
        /// Applies the scripts of a migration set that the database has not run yet and returns
        /// DbUp's result; throws when DbUp reports an error.
        /// </summary>
        internal static DatabaseUpgradeResult migrate(string connectionString, SqlScript[] migrations)
        {
            // LogToNowhere silences DbUp's logging, so failure details surface only through the
            // exception below.
            var result = DbUp.DeployChanges.To.SqliteDatabase(connectionString).WithScripts(migrations).LogToNowhere().Build().PerformUpgrade();
            // ErrorScript can be null, which leaves the name blank in the message. DbUp's original
            // error is kept as the inner exception.
            if (!result.Successful) throw new System.Exception($"migration {result.ErrorScript?.Name} failed", result.Error);
            return result;
        }
    }
}
