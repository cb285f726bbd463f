/*
 * Tests the AnalysisEventBll save and file methods. Each section of a NewAnalysis header is read,
 * changed in one field, saved with a user id and read again. The checks are that the change is
 * stored, that untouched fields such as LimitGcc 10 and CurrencyCode CZK survive, and that
 * ModifiedBy holds the user's name. The long-term cash flow tests create rows from file bytes,
 * then rename and remove them. FileStore.DeleteFile returning false is taken as the sign that
 * removal also deleted the stored file.
 */
using System.Text;
using NORSATIX.Isor.Common.Services;
using NORSATIX.Isor.CreditAnalysis.Bll;
using NORSATIX.Isor.CreditAnalysis.DAL;
using Xunit;

namespace NORSATIX.Isor.CreditAnalysis.Tests
{
    public class SaveTests
    {
        [Fact]
        public void SaveMethods_StoreTheEditWithTheActingUserAsModifiedBy()
        {
            long folder = Db.NewFolder();
            long document = Db.NewDocument(folder);
            long id = Db.NewAnalysis(folder, document).IdHeader;
            int user = Db.NewUser("Editor");

            Header header = AnalysisBll.GetAnalysisHeaderById(id);
            header.Recommendations = "grant";
            // Each save gets only the user id, so the 'Editor' checked below must come from the
            // users row made above.
            AnalysisEventBll.SaveHeader(header, user);
            Characteristic characteristic = AnalysisBll.GetCharacteristicByHeaderId(id);
            characteristic.LimitClient = 5;
            AnalysisEventBll.SaveCharacteristic(characteristic, user);
            CutOff cutOff = AnalysisBll.GetCutOffByHeaderId(id);
            cutOff.Equipment = true;
            AnalysisEventBll.SaveCutOff(cutOff, user);
            RedFlag redFlag = AnalysisBll.GetRedFlagByHeaderId(id);
            redFlag.ChangeHqCt = "Ano";
            AnalysisEventBll.SaveRedFlag(redFlag, user);
            Summary summary = AnalysisBll.GetSummaryByHeaderId(id);
            // Summary is saved without a change and is still expected to get ModifiedBy.
            AnalysisEventBll.SaveSummary(summary, user);
            ShortTermCashFlow cashFlow = AnalysisBll.GetShortTermCashFlowByHeaderId(id);
            cashFlow.Notes = "seasonal";
            AnalysisEventBll.SaveShortTermCashFlow(cashFlow, user);

            header = AnalysisBll.GetAnalysisHeaderById(id);
            characteristic = AnalysisBll.GetCharacteristicByHeaderId(id);
            cutOff = AnalysisBll.GetCutOffByHeaderId(id);
            redFlag = AnalysisBll.GetRedFlagByHeaderId(id);
            cashFlow = AnalysisBll.GetShortTermCashFlowByHeaderId(id);
            Assert.Equal(("grant", document), (header.Recommendations, header.DocumentId));
            Assert.Equal((5m, 10m), (characteristic.LimitClient, characteristic.LimitGcc));
            Assert.True(cutOff.Equipment);
            Assert.Equal("Ano", redFlag.ChangeHqCt);
            Assert.Equal(("seasonal", "CZK"), (cashFlow.Notes, cashFlow.CurrencyCode));
            // All six are assignable to CaEntity, so one Assert.All checks ModifiedBy on each.
            Assert.All(new CaEntity[] { header, characteristic, cutOff, redFlag, AnalysisBll.GetSummaryByHeaderId(id), cashFlow }, x => Assert.Equal("Editor", x.ModifiedBy));
        }

        [Fact]
        public void CreateLongTermCashFlow_StoresTheFileAndAListedRow()
        {
            long folder = Db.NewFolder();
            long document = Db.NewDocument(folder);
            Db.NewAnalysis(folder, document);
            // FileSize is expected to equal the byte count: 18 here, since every character is
            // ASCII and takes one byte in UTF-8.
            byte[] bytes = Encoding.UTF8.GetBytes("year;cash\n2027;100");

            long id = AnalysisEventBll.CreateLongTermCashFlow(bytes, "plan.csv", document, Db.NewUser("Author"));

            LongTermCashFlow row = Assert.Single(AnalysisBll.GetLongTermCashFlowByDocumentId(document));
            // FileSize is a long?, hence the cast for the tuple comparison.
            Assert.Equal((id, "plan.csv", (long?)bytes.Length, "Author"), (row.IdLongTermCashFlow, row.Filename, row.FileSize, row.CreatedBy));
            Assert.Equal(bytes, AnalysisBll.GetLongTermCashFlowFile(id));
        }

        [Fact]
        public void LongTermCashFlow_SaveEditsAndBothRemovesDeleteRowAndFile()
        {
            long folder = Db.NewFolder();
            long document = Db.NewDocument(folder);
            Db.NewAnalysis(folder, document);
            int user = Db.NewUser("Keeper");
            long first = AnalysisEventBll.CreateLongTermCashFlow(new byte[] { 1 }, "a.xlsx", document, user);
            long second = AnalysisEventBll.CreateLongTermCashFlow(new byte[] { 2 }, "b.xlsx", document, user);

            LongTermCashFlow row = AnalysisBll.GetLongTermCashFlowById(first);
            row.Filename = "renamed.xlsx";
            AnalysisEventBll.SaveLongTermCashFlow(row, user);
            Assert.Equal(("renamed.xlsx", "Keeper"), (AnalysisBll.GetLongTermCashFlowById(first).Filename, AnalysisBll.GetLongTermCashFlowById(first).ModifiedBy));

            // The file ids are read before removal, since the rows are gone afterwards.
            long firstFile = row.FileId.Value, secondFile = AnalysisBll.GetLongTermCashFlowById(second).FileId.Value;
            // Both remove overloads are covered, one taking the entity and the other the id.
            AnalysisEventBll.RemoveLongTermCashFlow(row, user);
            AnalysisEventBll.RemoveLongTermCashFlow(second, user);

            Assert.Empty(AnalysisBll.GetLongTermCashFlowByDocumentId(document));
            // Deleting a file that removal already deleted is expected to return false.
            Assert.False(FileStore.DeleteFile((int)firstFile));
            Assert.False(FileStore.DeleteFile((int)secondFile));
        }
    }
}
