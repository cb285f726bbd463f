/*
 * Reads one user's name from the users table by id and returns it as a User. It opens its own
 * Npgsql connection for the single parameterized query.
 */
using Npgsql;
using NORSATIX.Isor.CreditAnalysis.DAL;

namespace NORSATIX.Isor.Common.Services
{
    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class UserDirectory
    {
        /// <summary>The user with that id from the users table; null when there is none.</summary>
        public static User GetUser(int userId)
        {
            using (var connection = new NpgsqlConnection(Dal.ConnectionString))
            using (var command = new NpgsqlCommand("SELECT name FROM users WHERE iduser = @id", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("id", userId);
                // ExecuteScalar gives null when no row matches and DBNull for a NULL name. The `as
                // string` cast turns both into null, so the caller gets a null User either way.
                var name = command.ExecuteScalar() as string;
                return name == null ? null : new User { Id = userId, Name = name };
            }
        }
    }
}
