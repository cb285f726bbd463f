// Stand-in for the outside database library cz.belletix.db: only the members this project calls,
// running the given SQL with its parameters through Npgsql.
using System;
using System.Collections.Generic;
using Npgsql;

namespace cz.belletix.db
{
    public class DBLib
    {
        internal string ConnectionString { get; }

        public DBLib(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>The first column of the first row as a long; no row throws.</summary>
        public long GetLongResult(string sql, ParameterCollection pars)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                command.Parameters.AddRange(pars.Parameters.ToArray());
                object result = command.ExecuteScalar();
                if (result == null || result is DBNull)
                {
                    throw new InvalidOperationException("The query returned no row.");
                }
                return Convert.ToInt64(result);
            }
        }
    }

    public class ParameterCollection
    {
        internal List<NpgsqlParameter> Parameters { get; } = new List<NpgsqlParameter>();

        public ParameterCollection(DBLib db)
        {
        }

        public void AddLong(string name, long value)
        {
            Parameters.Add(new NpgsqlParameter(name, value));
        }
    }
}
