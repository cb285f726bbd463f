using System.Data;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace NORSATIX.Isor.CreditAnalysis.DAL
{
    public class CaEntities : IsorContext
    {
        public DbSet<Header> Headers { get; set; }
        public DbSet<Characteristic> Characteristics { get; set; }
        public DbSet<CutOff> CutOffs { get; set; }
        public DbSet<RedFlag> RedFlags { get; set; }
        public DbSet<Summary> Summaries { get; set; }
        public DbSet<ShortTermCashFlow> ShortTermCashFlows { get; set; }
        public DbSet<LongTermCashFlow> LongTermCashFlows { get; set; }

        /// <summary>
        /// Opens the context's connection when it is not open yet, so that a context that cannot reach
        /// its database fails here, and the calls that follow share one connection until it is disposed.
        /// </summary>
        public void CheckContext()
        {
            if (Database.GetDbConnection().State != ConnectionState.Open)
            {
                Database.OpenConnection();
            }
        }

        public void AddToHeaders(Header header)
        {
            Headers.Add(header);
        }

        public void Delete(object entity)
        {
            Remove(entity);
        }

        /// <summary>
        /// Copies the folder's active header, with its characteristic, cut-off, red flags, summary and
        /// short-term cash flow, for the new document, with the given analysis type and the acting user
        /// as creator. The copy becomes the folder's active header and the old one inactive; both are
        /// saved at once, and outKeyValue gets the new header's id.
        /// </summary>
        public void NewVersion(decimal folderId, decimal documentId, decimal analysisType, decimal userId, string userName, ref decimal? outKeyValue)
        {
            long idFolder = (long)folderId;
            Header old = Headers.Include(x => x.Characteristics).Include(x => x.CutOffs).Include(x => x.RedFlags)
                .Include(x => x.Summaries).Include(x => x.ShortTermCashFlows)
                .First(x => x.FolderId == idFolder && x.IsActive == true);

            Header header = Copy(old, userId, userName);
            header.DocumentId = (long)documentId;
            header.AnalysisType = analysisType;
            foreach (var section in old.Characteristics) Copy(section, userId, userName).Header = header;
            foreach (var section in old.CutOffs) Copy(section, userId, userName).Header = header;
            foreach (var section in old.RedFlags) Copy(section, userId, userName).Header = header;
            foreach (var section in old.Summaries) Copy(section, userId, userName).Header = header;
            foreach (var section in old.ShortTermCashFlows) Copy(section, userId, userName).Header = header;
            old.IsActive = false;

            AddToHeaders(header);
            SaveChanges();
            outKeyValue = header.IdHeader;
        }

        private static T Copy<T>(T source, decimal userId, string userName) where T : CaEntity, new()
        {
            T copy = new T();
            copy.UpdateAttributesCA(source);
            copy.CreatedById = (long)userId;
            copy.CreatedBy = userName;
            copy.ModifiedById = null;
            copy.ModifiedBy = null;
            return copy;
        }
    }
}
