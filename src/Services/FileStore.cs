using System.IO;
using Npgsql;
using NORSATIX.Isor.CreditAnalysis.DAL;

namespace NORSATIX.Isor.Common.Services
{
    /// <summary>Files kept in the storedfile table, each with its name, size and content type.</summary>
    public class FileStore
    {
        /// <summary>Stores the file and returns its new id.</summary>
        public static int SaveFile(byte[] content, string fileName, string contentType)
        {
            using (var connection = new NpgsqlConnection(Dal.ConnectionString))
            using (var command = new NpgsqlCommand("INSERT INTO storedfile (name, size, contenttype, content) VALUES (@name, @size, @contenttype, @content) RETURNING idfile", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("name", fileName);
                command.Parameters.AddWithValue("size", content.Length);
                command.Parameters.AddWithValue("contenttype", contentType);
                command.Parameters.AddWithValue("content", content);
                return (int)command.ExecuteScalar();
            }
        }

        /// <summary>False when there is no such file; the store keeps no attributes, so they are null.</summary>
        public static bool GetFileHeader(int fileId, out string fileName, out int fileSize, out string contentType, out string attributes)
        {
            byte[] content;
            attributes = null;
            return Read(fileId, false, out fileName, out fileSize, out contentType, out content);
        }

        /// <summary>False when there is no such file; the extension is the stored name's, with its dot.</summary>
        public static bool GetFile(int fileId, out string fileName, out int fileLength, out string contentType, out byte[] content, out string extension)
        {
            bool found = Read(fileId, true, out fileName, out fileLength, out contentType, out content);
            extension = Path.GetExtension(fileName);
            return found;
        }

        /// <summary>Reads the file's row, and its content only when asked: a header read needs none.</summary>
        private static bool Read(int fileId, bool withContent, out string fileName, out int fileLength, out string contentType, out byte[] content)
        {
            using (var connection = new NpgsqlConnection(Dal.ConnectionString))
            using (var command = new NpgsqlCommand("SELECT name, size, contenttype" + (withContent ? ", content" : "") + " FROM storedfile WHERE idfile = @id", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("id", fileId);
                using (var reader = command.ExecuteReader())
                {
                    bool found = reader.Read();
                    fileName = found ? reader[0] as string : null;
                    fileLength = found ? reader.GetInt32(1) : 0;
                    contentType = found ? reader[2] as string : null;
                    content = found && withContent ? reader[3] as byte[] : null;
                    return found;
                }
            }
        }

        /// <summary>False when there was no such file.</summary>
        public static bool DeleteFile(int fileId)
        {
            using (var connection = new NpgsqlConnection(Dal.ConnectionString))
            using (var command = new NpgsqlCommand("DELETE FROM storedfile WHERE idfile = @id", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("id", fileId);
                return command.ExecuteNonQuery() > 0;
            }
        }
    }
}
