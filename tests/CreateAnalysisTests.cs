/*
 * Tests AnalysisEventBll.CreateAnalysis against a live database. Each test builds a fresh analysis
 * folder whose related folder holds a credit-tool document, fills that document's tables and
 * questionnaires through Db, runs the creation and reads the result back through AnalysisBll and
 * the questionnaire layer. A second call on the same folder and document is expected to return the
 * same header id and refresh the sections under the new user rather than add a header. For a
 * SIMPLE folder the tests look at the characteristic, cut-off, red flag and summary; for STANDART
 * they look at the short-term cash flow and the questionnaires.
 */
using System.Linq;
using cz.belletix.db;
using NORSATIX.Isor.CreditAnalysis.Bll;
using NORSATIX.Isor.CreditAnalysis.Common;
using NORSATIX.Isor.CreditAnalysis.DAL;
using NORSATIX.Isor.Dotazniky.DAL;
using Xunit;

namespace NORSATIX.Isor.CreditAnalysis.Tests
{
    public class CreateAnalysisTests
    {
        /// <summary>
        /// One DBLib on the tests' connection string is passed as both database arguments of
        /// CreateAnalysis.
        /// </summary>
        private readonly DBLib db = new DBLib(Dal.ConnectionString);

        /// <summary>
        /// Single throws when no question, or more than one, in that questionnaire has the code, so
        /// a missing copy fails the test here.
        /// </summary>
        private static Question Question(long document, string type, string code)
        {
            using (var context = Dotazniky.Bll.Bll.CreateContext())
            {
                return Dotazniky.Bll.QuestionnaireBll.GetOrCreateForId(context, document, type).Questions.Single(x => x.Code == code);
            }
        }

        /// <summary>A folder of that process, its analysis document and its related folder's active credit-tool document.</summary>
        private static (long ctDocument, long folder, long document) NewFolder(string process)
        {
            // The credit-tool folder gets a null process. The analysis folder points at it through
            // relatedctfolderid, and CreateAnalysis is expected to find the credit-tool document
            // there.
            long ctFolder = Db.NewFolder(null);
            long ctDocument = Db.NewDocument(ctFolder, "CREDITTOOL");
            long folder = Db.NewFolder(process, ctFolder);
            return (ctDocument, folder, Db.NewDocument(folder));
        }

        [Fact]
        public void Simple_CreatesTheSectionsFromTheCreditToolAndRefreshesThem()
        {
            var (ctDocument, folder, document) = NewFolder("SIMPLE");
            // isgcc true with gcc 77 is checked below as 'Y77' read back from the folder row, that
            // is isgcc 'Y' and gccid 77 written to mimemexanalysisfolder.
            Db.Exec("INSERT INTO basicinfo (iddocument, isgcc, gcc) VALUES (@p0, true, 77)", ctDocument);
            // These answers are expected to reappear in the sections. The text 1500 becomes
            // LimitGcc 1500. RegionalFC 'Ano' becomes true with its note. Equipment answered 'ano'
            // in lower case is expected as false. CTChangePlace 'Ne' and its note go to the red
            // flag.
            Db.CtAnswer(ctDocument, "CTSegmentationAnalyze", "CTLimitGCC", "1500");
            Db.CtAnswer(ctDocument, "CTSegmentationAnalyze", "CTGCCPerson", "Ano");
            Db.CtAnswer(ctDocument, "CTKOCriteriaAfter", "RegionalFC", "Ano", "branch abroad");
            Db.CtAnswer(ctDocument, "CTKOCriteriaAfter", "Equipment", "ano");
            Db.CtAnswer(ctDocument, "CTRedFlags", "CTChangePlace", "Ne", "same seat");
            // PregradingSE 3 is expected in the characteristic's PregradingSe, while its
            // Pregrading is expected to stay null although 5 is given here.
            var simpleInfo = new AnalysisSimpleInfo { RatingModel = "SE", Pregrading = "5", PregradingSE = "3", Indebtedness = 0.4m };

            long id = AnalysisEventBll.CreateAnalysis(folder, document, Db.NewUser("Creator"), db, db, false, simpleInfo);

            Assert.Equal(id, AnalysisBll.GetAnalysisHeaderByDocumentId(document).IdHeader);
            Characteristic characteristic = AnalysisBll.GetCharacteristicByDocumentId(document);
            // The tuple compares every field at once. PlsOver30Y and LoanMaturity are expected as
            // 0 and CollateralWcv as null, since none of them is fed from the inputs above.
            Assert.Equal((1500m, "SE", "3", null, 0.4m, 0m, 0m, null), (characteristic.LimitGcc, characteristic.RatingModel, characteristic.PregradingSe,
                characteristic.Pregrading, characteristic.Indebtedness, characteristic.PlsOver30Y, characteristic.LoanMaturity, characteristic.CollateralWcv));
            CutOff cutOff = AnalysisBll.GetCutOffByDocumentId(document);
            Assert.Equal(("Ano", true, "branch abroad", false, null), (cutOff.GccMemberCt, cutOff.RegionalFc, cutOff.RegionalFcNote, cutOff.Equipment, cutOff.ActivityFacility));
            RedFlag redFlag = AnalysisBll.GetRedFlagByDocumentId(document);
            // CreatedBy is expected to hold the name 'Creator' from the users row, not the id
            // passed to CreateAnalysis.
            Assert.Equal(("Ne", "same seat", "Creator"), (redFlag.ChangeHqCt, redFlag.ChangeHqNoteCt, redFlag.CreatedBy));
            Assert.NotNull(AnalysisBll.GetSummaryByDocumentId(document));
            Assert.Equal("Y77", Db.Scalar("SELECT isgcc || gccid FROM mimemexanalysisfolder WHERE idfolder = @p0", folder));

            // The refresh run with another user must return the same header id, leave one header
            // row for the document and set ModifiedBy to 'Refresher'.
            Assert.Equal(id, AnalysisEventBll.CreateAnalysis(folder, document, Db.NewUser("Refresher"), db, db, false, simpleInfo));
            Assert.Equal(1L, Db.Scalar("SELECT count(*) FROM header WHERE documentid = @p0", document));
            Assert.Equal("Refresher", AnalysisBll.GetCharacteristicByDocumentId(document).ModifiedBy);
        }

        [Fact]
        public void WithoutCreditToolDocumentOnlyTheHeader_UnknownProcessMinusOne()
        {
            // Built by hand because the only credit-tool document starts CANCELED and two analysis
            // folders share one credit-tool folder.
            long ctFolder = Db.NewFolder(null);
            Db.NewDocument(ctFolder, "CREDITTOOL", "CANCELED");
            long folder = Db.NewFolder("SIMPLE", ctFolder), otherFolder = Db.NewFolder("OTHER", ctFolder);
            long document = Db.NewDocument(folder), otherDocument = Db.NewDocument(otherFolder);
            int user = Db.NewUser("Creator");

            // With no active credit-tool document, only a header is expected and the
            // characteristic stays absent.
            long id = AnalysisEventBll.CreateAnalysis(folder, document, user, db, db, false, new AnalysisSimpleInfo());
            Assert.Equal(id, AnalysisBll.GetAnalysisHeaderByDocumentId(document).IdHeader);
            Assert.Null(AnalysisBll.GetCharacteristicByDocumentId(document));

            // An active credit-tool document exists from here on. The -1 for otherFolder therefore
            // comes from its unknown process OTHER, and no header is written for it.
            Db.NewDocument(ctFolder, "CREDITTOOL");
            Assert.Equal(-1, AnalysisEventBll.CreateAnalysis(otherFolder, otherDocument, user, db, db, false, new AnalysisSimpleInfo()));
            Assert.False(AnalysisBll.ExistsAnalysis(otherFolder));
        }

        [Fact]
        public void Standart_CreatesTheCashFlowAndSetsUpTheQuestionnairesFromTheCreditTool()
        {
            var (ctDocument, folder, document) = NewFolder("STANDART");
            // zakazovavyroba 'Y' is expected to answer CABranch_03 with valuation 1. After it is
            // set to 'N' below, a run with true gives valuation 2.
            Db.Exec("INSERT INTO zadzakvyr (iddocument, zakazovavyroba) VALUES (@p0, 'Y')", ctDocument);
            // CTManagementTime 'Good' with valuation 2 is expected to become CAManagement_01
            // answered 'Ne', valuation 2, with the same comment; this matches the seeded template
            // answer _02. The irrelevant CTManagementPovest is expected to make CAManagement_02
            // irrelevant.
            Db.CtAnswer(ctDocument, "CTManagment", "CTManagementTime", "Good", "weekly reports", 2);
            Db.CtAnswer(ctDocument, "CTManagment", "CTManagementPovest", "Bad", irrelevant: true);
            // The credit-tool questionnaire's note is expected to land in the header's
            // ManagementNote.
            Db.Exec("UPDATE questionnaire SET note = 'family firm' WHERE iddocument = @p0", ctDocument);

            long id = AnalysisEventBll.CreateAnalysis(folder, document, Db.NewUser("Creator"), db, db, true, null);

            Assert.Equal("Creator", AnalysisBll.GetShortTermCashFlowByDocumentId(document).CreatedBy);
            Assert.Equal("family firm", AnalysisBll.GetAnalysisHeaderById(id).ManagementNote);
            Assert.Equal(1m, Question(document, "CABranch", "CABranch_03").Answers.Single().Valuation);
            Assert.False(Question(document, "CABranch", "CABranch_04").IsIrrelevant);
            Assert.True(Question(document, "CAProprietaryStructure", "CAProprietaryStructure_08").IsIrrelevant);
            Assert.True(Question(document, "CACustomers", "CACustomers_09").IsIrrelevant);
            Assert.True(Question(document, "CASuppliers", "CASuppliers_07").IsIrrelevant);
            Answer management = Question(document, "CAManagement", "CAManagement_01").Answers.Single();
            Assert.Equal((2m, "Ne", "weekly reports"), (management.Valuation, management.Name, management.Commentvalue));
            Assert.True(Question(document, "CAManagement", "CAManagement_02").IsIrrelevant);

            // This run passes false and only the cash flow's ModifiedBy is checked. The valuation
            // change further down is checked on a run with true.
            AnalysisEventBll.CreateAnalysis(folder, document, Db.NewUser("Refresher"), db, db, false, null);
            Assert.Equal("Refresher", AnalysisBll.GetShortTermCashFlowByDocumentId(document).ModifiedBy);

            Db.Exec("UPDATE zadzakvyr SET zakazovavyroba = 'N' WHERE iddocument = @p0", ctDocument);
            AnalysisEventBll.CreateAnalysis(folder, document, Db.NewUser("Refresher"), db, db, true, null);
            Assert.Equal(2m, Question(document, "CABranch", "CABranch_03").Answers.Single().Valuation);
        }
    }
}
