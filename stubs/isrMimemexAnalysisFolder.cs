// Stand-in for the outside folder library cz.belletix.ISRCorporateBase: an analysis folder read from
// and saved to its row in mimemexanalysisfolder (stubs/schema.sql); only the members this project calls.
using Npgsql;
using cz.belletix.db;

namespace cz.belletix.ISRCorporateBase
{
    public class isrMimemexAnalysisFolder
    {
        private readonly DBLib db;
        private readonly long folderId;
        private readonly long relatedCtFolderId;

        public string AnalysisProcess { get; set; }
        public long IdPartner { get; set; }
        public long? GccId { get; set; }
        public string IsGcc { get; set; }

        public isrMimemexAnalysisFolder(DBLib db, DBLib wf, long folderId)
        {
            this.db = db;
            this.folderId = folderId;
            using (var connection = new NpgsqlConnection(db.ConnectionString))
            using (var command = new NpgsqlCommand("SELECT analysisprocess, idpartner, gccid, isgcc, relatedctfolderid FROM mimemexanalysisfolder WHERE idfolder = @id", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("id", folderId);
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new System.InvalidOperationException("Folder " + folderId + " not found");
                    }
                    AnalysisProcess = reader.IsDBNull(0) ? null : reader.GetString(0);
                    IdPartner = reader.IsDBNull(1) ? 0 : reader.GetInt64(1);
                    GccId = reader.IsDBNull(2) ? null : reader.GetInt64(2);
                    IsGcc = reader.IsDBNull(3) ? null : reader.GetString(3);
                    relatedCtFolderId = reader.IsDBNull(4) ? 0 : reader.GetInt64(4);
                }
            }
        }

        /// <summary>The id of the credit-tool folder related to this analysis folder.</summary>
        public long GetRelatedCT()
        {
            return relatedCtFolderId;
        }

        public void Save(long userId, string userName)
        {
            using (var connection = new NpgsqlConnection(db.ConnectionString))
            using (var command = new NpgsqlCommand("UPDATE mimemexanalysisfolder SET gccid = @gccid, isgcc = @isgcc, modifiedbyid = @userid, modifiedby = @username WHERE idfolder = @id", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("gccid", (object)GccId ?? System.DBNull.Value);
                command.Parameters.AddWithValue("isgcc", (object)IsGcc ?? System.DBNull.Value);
                command.Parameters.AddWithValue("userid", userId);
                command.Parameters.AddWithValue("username", (object)userName ?? System.DBNull.Value);
                command.Parameters.AddWithValue("id", folderId);
                command.ExecuteNonQuery();
            }
        }
    }
}
