using System;
using Microsoft.EntityFrameworkCore;

namespace NORSATIX.Isor.CreditAnalysis.DAL
{
    public class Dal
    {
        /// <summary>
        /// The one setting: the environment variable ISOR_DB, an Npgsql connection string. Unset, it
        /// points at the database that setup-db.sh creates on this machine.
        /// </summary>
        public static string ConnectionString
        {
            get { return Environment.GetEnvironmentVariable("ISOR_DB") ?? "Host=localhost;Database=isor;Username=isor;Password=isor"; }
        }

        public static CaEntities CreateContext()
        {
            return new CaEntities();
        }
    }

    /// <summary>
    /// The base of the modules' contexts: PostgreSQL on the one setting, and tables and columns named as
    /// their classes and properties in lower case, as the schemas write them.
    /// </summary>
    public abstract class IsorContext : DbContext
    {
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(Dal.ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            foreach (var entityType in modelBuilder.Model.GetEntityTypes())
            {
                entityType.SetTableName(entityType.ClrType.Name.ToLowerInvariant());
                foreach (var property in entityType.GetProperties())
                {
                    property.SetColumnName(property.Name.ToLowerInvariant());
                }
            }
        }
    }
}
