// Stands in for the player's COM server: its database (SQL queries, song queries) on a SQLite file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace SongsDB.StandIn
{
    internal class StandInDatabase : SDBDatabase
    {
        private readonly object _lock = new object();
        private readonly SqliteConnection _connection;
        private readonly StandInApplication _app;

        public StandInDatabase(StandInApplication app, string databaseFile)
        {
            _app = app;
            _connection = new SqliteConnection("Data Source=" + databaseFile);
            _connection.Open();
            if (Query("SELECT COUNT(1) FROM sqlite_master WHERE name = 'Songs'").Rows[0][0].Equals(0L))
            {
                using (var stream = typeof(StandInDatabase).Assembly.GetManifestResourceStream("SongsDB.StandIn.schema.sql"))
                using (var reader = new StreamReader(stream))
                {
                    Query(reader.ReadToEnd());
                }
            }
        }

        public SDBDBIterator OpenSQL(string SQL)
        {
            return new StandInDBIterator(Query(SQL));
        }

        public SDBSongIterator QuerySongs(string SQLCondition)
        {
            return new StandInSongIterator(QuerySongData("SELECT * FROM Songs WHERE " + SQLCondition));
        }

        internal List<SDBSongData> QuerySongData(string sql, params object[] args)
        {
            var result = Query(sql, args);
            return result.Rows.Select(row => (SDBSongData)new StandInSongData(_app, result.Names, row)).ToList();
        }

        /// <summary>
        /// Runs the SQL (several statements too) with its values as parameters @p0, @p1, ... and
        /// reads all rows of the first result at once.
        /// </summary>
        internal StandInRows Query(string sql, params object[] args)
        {
            lock (_lock)
            {
                using (var command = new SqliteCommand(sql, _connection))
                {
                    for (var i = 0; i < args.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, args[i]);
                    }

                    using (var reader = command.ExecuteReader())
                    {
                        var result = new StandInRows { Names = new string[reader.FieldCount] };
                        for (var i = 0; i < reader.FieldCount; i++)
                        {
                            result.Names[i] = reader.GetName(i);
                        }

                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            result.Rows.Add(row);
                        }

                        while (reader.NextResult())
                        {
                        }

                        return result;
                    }
                }
            }
        }
    }

    internal class StandInRows
    {
        public string[] Names;
        public List<object[]> Rows = new List<object[]>();
    }

    internal class StandInDBIterator : SDBDBIterator
    {
        private readonly StandInRows _rows;
        private int _position;

        public StandInDBIterator(StandInRows rows)
        {
            _rows = rows;
        }

        public bool EOF => _position >= _rows.Rows.Count;

        public void Next()
        {
            _position++;
        }

        public string this[int Index] => AsText(get_ValueByIndex(Index));

        public string get_StringByName(string Name)
        {
            return AsText(get_ValueByName(Name));
        }

        public object get_ValueByName(string Name)
        {
            return get_ValueByIndex(Array.FindIndex(_rows.Names, n => string.Equals(n, Name, StringComparison.OrdinalIgnoreCase)));
        }

        public object get_ValueByIndex(int Index)
        {
            var value = _rows.Rows[_position][Index];
            return value is DBNull ? null : value;
        }

        internal static string AsText(object value)
        {
            return value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    internal class StandInSongIterator : SDBSongIterator
    {
        private readonly List<SDBSongData> _songs;
        private int _position;

        public StandInSongIterator(List<SDBSongData> songs)
        {
            _songs = songs;
        }

        public bool EOF => _position >= _songs.Count;

        public SDBSongData Item => EOF ? null : _songs[_position];

        public void Next()
        {
            _position++;
        }
    }
}
