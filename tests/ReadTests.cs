/*
 * Tests the AnalysisBll reads on rows made by Db.NewAnalysis. The reads cover existence per
 * folder, header lookups by id and by document, each section by header id and by document id,
 * long-term cash flows, and a folder's active credit-tool document. The full-header read is
 * expected to give null for an inactive header, while the plain read by document still returns it.
 * Long-term cash flows with IsActive false are expected to be left out of every read, even the one
 * by their own id.
 */
using System;
using System.Linq;
using cz.belletix.db;
using NORSATIX.Isor.CreditAnalysis.Bll;
using NORSATIX.Isor.CreditAnalysis.DAL;
using Xunit;

namespace NORSATIX.Isor.CreditAnalysis.Tests
{
    public class ReadTests
    {
        [Fact]
        public void ExistsAnalysis_TellsWhetherTheFolderHasAHeader()
        {
            long folder = Db.NewFolder();
            Db.NewAnalysis(folder, Db.NewDocument(folder));

            Assert.True(AnalysisBll.ExistsAnalysis(folder));
            Assert.False(AnalysisBll.ExistsAnalysis(Db.NewFolder()));
        }

        [Fact]
        public void HeaderReads_FullHeaderOnlyWhenActiveWithItsSections()
        {
            long folder = Db.NewFolder();
            long document = Db.NewDocument(folder), inactiveDocument = Db.NewDocument(folder);
            Header header = Db.NewAnalysis(folder, document);
            // This second header in the same folder is inactive. The plain document read must
            // still find it, but the full read must not.
            Db.NewAnalysis(folder, inactiveDocument, active: false);

            Assert.Equal(document, AnalysisBll.GetAnalysisHeaderById(header.IdHeader).DocumentId);
            Assert.Equal(header.IdHeader, AnalysisBll.GetAnalysisHeaderByDocumentId(document).IdHeader);
            Assert.NotNull(AnalysisBll.GetAnalysisHeaderByDocumentId(inactiveDocument));
            using (var context = Dal.CreateContext())
            {
                Header full = AnalysisBll.GetFullAnalysisHeaderByDocumentId(context, document);
                Assert.Equal(10m, full.Characteristic.LimitGcc);
                Assert.NotNull(full.CutOff);
                Assert.NotNull(full.RedFlag);
                Assert.NotNull(full.Summary);
                Assert.Null(AnalysisBll.GetFullAnalysisHeaderByDocumentId(context, inactiveDocument));
            }
        }

        [Fact]
        public void SectionReads_ByHeaderIdAndByDocumentId()
        {
            long folder = Db.NewFolder();
            long document = Db.NewDocument(folder);
            long id = Db.NewAnalysis(folder, document).IdHeader;

            Assert.Equal(10m, AnalysisBll.GetCharacteristicByHeaderId(id).LimitGcc);
            Assert.Equal(id, AnalysisBll.GetCharacteristicByDocumentId(document).Header.IdHeader);
            Assert.Equal(id, AnalysisBll.GetCutOffByHeaderId(id).IdHeader);
            Assert.Equal(id, AnalysisBll.GetCutOffByDocumentId(document).Header.IdHeader);
            Assert.Equal(id, AnalysisBll.GetRedFlagByHeaderId(id).IdHeader);
            Assert.Equal(id, AnalysisBll.GetRedFlagByDocumentId(document).Header.IdHeader);
            Assert.Equal(id, AnalysisBll.GetSummaryByHeaderId(id).IdHeader);
            Assert.Equal(id, AnalysisBll.GetSummaryByDocumentId(document).Header.IdHeader);
            Assert.Equal("CZK", AnalysisBll.GetShortTermCashFlowByHeaderId(id).CurrencyCode);
            Assert.Equal(id, AnalysisBll.GetShortTermCashFlowByDocumentId(document).Header.IdHeader);
            // A document with no header gives null rather than throwing.
            Assert.Null(AnalysisBll.GetSummaryByDocumentId(Db.NewDocument(folder)));
        }

        [Fact]
        public void LongTermCashFlowReads_LeaveInactiveRowsOut()
        {
            long folder = Db.NewFolder();
            long document = Db.NewDocument(folder);
            Header header = Db.NewAnalysis(folder, document);
            // IsActive is left unset on the first row, so the test relies on that default counting
            // as active.
            LongTermCashFlow active = new LongTermCashFlow { Filename = "active.xlsx" }, inactive = new LongTermCashFlow { Filename = "old.xlsx", IsActive = false };
            using (var context = Dal.CreateContext())
            {
                // Attach tracks the header already saved by NewAnalysis without inserting it
                // again. The two new rows are linked to it only through their Header property
                // before SaveChanges.
                context.Attach(header);
                active.Header = header;
                inactive.Header = header;
                context.SaveChanges();
            }

            Assert.Equal("active.xlsx", Assert.Single(AnalysisBll.GetLongTermCashFlowByHeaderId(header.IdHeader)).Filename);
            Assert.Equal(active.IdLongTermCashFlow, Assert.Single(AnalysisBll.GetLongTermCashFlowByDocumentId(document)).IdLongTermCashFlow);
            Assert.Equal("active.xlsx", AnalysisBll.GetLongTermCashFlowById(active.IdLongTermCashFlow).Filename);
            Assert.Null(AnalysisBll.GetLongTermCashFlowById(inactive.IdLongTermCashFlow));
        }

        [Fact]
        public void GetActiveCTIdDocument_FindsTheDocumentThatIsNotCancelled()
        {
            // GetActiveCTIdDocument reads through a DBLib rather than an Entity Framework context.
            var db = new DBLib(Dal.ConnectionString);
            // ctFolder holds a cancelled and an active credit-tool document plus an analysis
            // document, and only the active CREDITTOOL one must be picked. cancelledFolder has
            // only a cancelled one, for which Int64.MinValue is expected.
            long ctFolder = Db.NewFolder(null), cancelledFolder = Db.NewFolder(null);
            Db.NewDocument(ctFolder, "CREDITTOOL", "CANCELED");
            long active = Db.NewDocument(ctFolder, "CREDITTOOL");
            Db.NewDocument(ctFolder);
            Db.NewDocument(cancelledFolder, "CREDITTOOL", "CANCELED");

            Assert.Equal(active, AnalysisBll.GetActiveCTIdDocument(db, ctFolder));
            Assert.Equal(Int64.MinValue, AnalysisBll.GetActiveCTIdDocument(db, cancelledFolder));
        }
    }
}
