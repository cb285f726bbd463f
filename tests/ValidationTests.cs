/*
 * Tests the Validation rules against records built through the Db helper: header checks, whether
 * one questionnaire is valid, and whole-analysis validation. Each test creates its own folder and
 * documents, then alternates Db.EditQuestionnaire edits with assertions, so the order of steps
 * within a test matters. Answer is the shared helper that gives a question a valued, commented
 * answer.
 */
using System.Linq;
using NORSATIX.Isor.CreditAnalysis.Bll;
using NORSATIX.Isor.CreditAnalysis.DAL;
using NORSATIX.Isor.Dotazniky.DAL;
using Xunit;

namespace NORSATIX.Isor.CreditAnalysis.Tests
{
    public class ValidationTests
    {
        /// <summary>
        /// Adds an answer with Valuation 1; the default comment "ok" is non-empty, while passing ""
        /// lets a test trigger the mandatory-comment failure.
        /// </summary>
        private static void Answer(Question question, string comment = "ok")
        {
            question.Answers.Add(new Answer { Valuation = 1, Commentvalue = comment });
        }

        [Fact]
        public void HeaderChecks_SimpleOrNotApplicable_AndARecommendation()
        {
            long folder = Db.NewFolder();
            long simple = Db.NewDocument(folder), notApplicable = Db.NewDocument(folder), standart = Db.NewDocument(folder);
            // Three header cases: "SIMPLE" with recommendation "grant", "N/A" with an empty
            // recommendation, and "STANDART" with a null recommendation.
            foreach (var (document, code, recommendation) in new[] { (simple, "SIMPLE", "grant"), (notApplicable, "N/A", ""), (standart, "STANDART", null) })
            {
                Header header = Db.NewAnalysis(folder, document);
                header.FinalResultCode = code;
                header.Recommendations = recommendation;
                AnalysisEventBll.SaveHeader(header, Db.NewUser("Analyst"));
            }

            Assert.True(Validation.IsEvaluatedAsSimple(simple));
            Assert.True(Validation.IsEvaluatedAsSimple(notApplicable));
            Assert.False(Validation.IsEvaluatedAsSimple(standart));
            // A fresh document with no saved header yields false here and for
            // IsValidRecommendation.
            Assert.False(Validation.IsEvaluatedAsSimple(Db.NewDocument(folder)));
            Assert.True(Validation.IsValidRecommendation(simple));
            // Only the simple document passes, so the N/A case shows that an empty recommendation
            // fails even when its result code counts as simple.
            Assert.False(Validation.IsValidRecommendation(notApplicable));
            Assert.False(Validation.IsValidRecommendation(standart));
            Assert.False(Validation.IsValidRecommendation(Db.NewDocument(folder)));
        }

        [Fact]
        public void IsValidQuestionnaire_MandatoryValuationAndComment_SkipsIrrelevantAndOptional()
        {
            long folder = Db.NewFolder();
            long document = Db.NewDocument(folder);
            Assert.False(Validation.IsValidQuestionnaire(document, "CAManagement"));

            // CAManagement_01 is mandatory with a mandatory comment; CAManagement_02 is optional.
            Db.EditQuestionnaire(document, "CAManagement", x => { });
            // An edit that changes nothing still fails, because the mandatory question has no
            // answer yet.
            Assert.False(Validation.IsValidQuestionnaire(document, "CAManagement"));
            // Marking the mandatory question irrelevant exempts it, and the optional question
            // never blocks, so the next check passes.
            Db.EditQuestionnaire(document, "CAManagement", x => x.Questions.Single(q => q.Code == "CAManagement_01").IsIrrelevant = true);
            Assert.True(Validation.IsValidQuestionnaire(document, "CAManagement"));
            Db.EditQuestionnaire(document, "CAManagement", x =>
            {
                var question = x.Questions.Single(q => q.Code == "CAManagement_01");
                question.IsIrrelevant = false;
                Answer(question, comment: "");
            });
            // The answer has a valuation but an empty mandatory comment, so validation fails;
            // setting the comment to "ok" restores validity.
            Assert.False(Validation.IsValidQuestionnaire(document, "CAManagement"));
            Db.EditQuestionnaire(document, "CAManagement", x => x.Questions.Single(q => q.Code == "CAManagement_01").Answers.Single().Commentvalue = "ok");
            Assert.True(Validation.IsValidQuestionnaire(document, "CAManagement"));
        }

        [Fact]
        public void IsValidAvalysis_FirstFailingTypeInOrder_AndTheCashFlowNotesRule()
        {
            long folder = Db.NewFolder();
            long document = Db.NewDocument(folder);
            foreach (string type in Validation.QN_TYPES)
            {
                // Answers every question of each type, so with no analysis header yet
                // IsValidAvalysis returns null, meaning no type fails.
                Db.EditQuestionnaire(document, type, x => { foreach (var question in x.Questions) Answer(question); });
            }
            Assert.Null(Validation.IsValidAvalysis(document));

            // Once an analysis header exists, CAFinSituationFuture passes the plain check but
            // fails with the extra true argument, and IsValidAvalysis reports that type.
            Db.NewAnalysis(folder, document);
            Assert.True(Validation.IsValidQuestionnaire(document, "CAFinSituationFuture"));
            Assert.False(Validation.IsValidQuestionnaire(document, "CAFinSituationFuture", true));
            Assert.Equal("CAFinSituationFuture", Validation.IsValidAvalysis(document));

            // CACustomers and CAManagement now lack a valuation, yet the result is CAManagement
            // rather than CAFinSituationFuture, matching the first failing type in order being
            // returned.
            Db.EditQuestionnaire(document, "CACustomers", x => x.Questions.Single().Answers.Single().Valuation = null);
            Db.EditQuestionnaire(document, "CAManagement", x => x.Questions.Single(q => q.Code == "CAManagement_01").Answers.Single().Valuation = null);
            Assert.Equal("CAManagement", Validation.IsValidAvalysis(document));
        }
    }
}
