/*
 * Tests AnalysisEventBll.NewVersion, which builds the analysis of a new document from an old one
 * in the same folder. The first test expects the new document to get copies of the header and
 * every section, the CAManagement answers and note, and the acting user's name as creator. The old
 * document is then expected to give no full header, which ReadTests shows for an inactive header.
 * The second test covers four cases: a SIMPLE folder with a type 1 header whose questionnaire is
 * not copied, a source document without a header that throws, an overload taking a process name,
 * and a folder with no analysis that stays without one.
 */
using System;
using NORSATIX.Isor.CreditAnalysis.Bll;
using NORSATIX.Isor.CreditAnalysis.DAL;
using NORSATIX.Isor.Dotazniky.Bll;
using Xunit;

namespace NORSATIX.Isor.CreditAnalysis.Tests
{
    public class NewVersionTests
    {
        [Fact]
        public void NewVersion_CopiesTheActiveHeaderSectionsAndQuestionnaires()
        {
            long folder = Db.NewFolder("STANDART");
            long oldDocument = Db.NewDocument(folder), newDocument = Db.NewDocument(folder);
            Db.NewAnalysis(folder, oldDocument, analysisType: 2);
            // Every question created from the CAManagement templates gets an answer of valuation 1
            // with comment 'ok'. The copy and the Validation check below are measured against
            // this.
            Db.EditQuestionnaire(oldDocument, "CAManagement", questionnaire =>
            {
                questionnaire.Note = "kept";
                foreach (var question in questionnaire.Questions)
                {
                    question.Answers.Add(new Dotazniky.DAL.Answer { Valuation = 1, Commentvalue = "ok" });
                }
            });

            AnalysisEventBll.NewVersion(folder, newDocument, oldDocument, Db.NewUser("Versioner"), "Versioner");

            using (var context = Dal.CreateContext())
            {
                Header header = AnalysisBll.GetFullAnalysisHeaderByDocumentId(context, newDocument);
                // Both the header and the copied characteristic must name 'Versioner' as creator,
                // while LimitGcc 10 comes from NewAnalysis.
                Assert.Equal((2m, "Versioner", 10m, "Versioner"), (header.AnalysisType, header.CreatedBy, header.Characteristic.LimitGcc, header.Characteristic.CreatedBy));
                Assert.NotNull(header.CutOff);
                Assert.NotNull(header.RedFlag);
                Assert.NotNull(header.Summary);
                Assert.Null(AnalysisBll.GetFullAnalysisHeaderByDocumentId(context, oldDocument));
            }
            Assert.Equal("CZK", AnalysisBll.GetShortTermCashFlowByDocumentId(newDocument).CurrencyCode);
            Assert.All(SimpleAnswerInfoBll.GetList("CAManagement", newDocument), x => Assert.Equal((1m, "ok"), (x.Valuation, x.Commentvalue)));
            Assert.Equal("kept", Db.Scalar("SELECT note FROM questionnaire WHERE iddocument = @p0 AND type = 'CAManagement'", newDocument));
            Assert.True(Validation.IsValidQuestionnaire(newDocument, "CAManagement"));
        }

        [Fact]
        public void NewVersion_SimpleCopiesNoQuestionnaire_MissingHeaderThrows_FolderWithoutAnalysisStays()
        {
            long folder = Db.NewFolder();
            long oldDocument = Db.NewDocument(folder), newDocument = Db.NewDocument(folder);
            Db.NewAnalysis(folder, oldDocument, analysisType: 1);
            Db.EditQuestionnaire(oldDocument, "CAManagement", questionnaire => questionnaire.Note = "not copied");

            AnalysisEventBll.NewVersion(folder, newDocument, oldDocument, Db.NewUser("Versioner"), "Versioner");
            Assert.Equal(1m, AnalysisBll.GetAnalysisHeaderByDocumentId(newDocument).AnalysisType);
            Assert.Empty(SimpleAnswerInfoBll.GetList("CAManagement", newDocument));

            // Neither fresh document has a header. Assert.Throws passes only for exactly
            // System.Exception, not a subclass.
            Assert.Throws<Exception>(() => AnalysisEventBll.NewVersion(folder, Db.NewDocument(folder), Db.NewDocument(folder), 1, "Versioner"));

            long emptyFolder = Db.NewFolder();
            // This overload takes a process name instead of an old document. For a folder with no
            // header it is expected to create nothing.
            AnalysisEventBll.NewVersion(emptyFolder, Db.NewDocument(emptyFolder), "STANDART", 1, "Versioner");
            Assert.False(AnalysisBll.ExistsAnalysis(emptyFolder));
        }
    }
}
