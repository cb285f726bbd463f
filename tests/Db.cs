/*
 * Static helpers that write test rows straight into the database. Most use raw SQL through Scalar;
 * Entity Framework contexts handle the analysis sections and questionnaires. The static
 * constructor runs once, before the first helper call, and seeds the questionnaire templates and
 * the document type and state codes. ON CONFLICT DO NOTHING skips rows an earlier run already left
 * instead of raising a conflict. The inserting helpers return ids from RETURNING clauses, so tests
 * work on their own new folders and documents.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Npgsql;
using NORSATIX.Isor.CreditAnalysis.DAL;
using NORSATIX.Isor.Dotazniky.DAL;

namespace NORSATIX.Isor.CreditAnalysis.Tests
{
    /// <summary>Input rows for the tests, each run with new ids, in the database that setup-db.sh makes.</summary>
    static class Db
    {
        // Analysis questionnaire templates: every question has the answers _01 (valuation 1) and _02 (valuation 2).
        static Db()
        {
            // The second INSERT cross-joins the templates with a VALUES list. For CABranch_03 it
            // makes CABranch_03_01 ('Ano', 1) and CABranch_03_02 ('Ne', 2).
            Exec(@"INSERT INTO templatequestion (type, code, ismandatory, ismandatorycomment) VALUES
                ('CABranch', 'CABranch_03', true, false), ('CABranch', 'CABranch_04', true, false), ('CABranch', 'CABranch_05', true, false),
                ('CAProprietaryStructure', 'CAProprietaryStructure_08', true, false),
                ('CAManagement', 'CAManagement_01', true, true), ('CAManagement', 'CAManagement_02', false, false),
                ('CACustomers', 'CACustomers_09', true, false), ('CASuppliers', 'CASuppliers_07', true, false),
                ('CAFinInstitutions', 'CAFinInstitutions_01', true, false), ('CAFinSituationActual', 'CAFinSituationActual_01', true, false),
                ('CAFinSituationFuture', 'CAFinSituationFuture_01', true, false)
                ON CONFLICT DO NOTHING;
                INSERT INTO templateanswer (idtemplatequestion, code, name, valuation)
                SELECT idtemplatequestion, code || a.suffix, a.name, a.valuation
                FROM templatequestion, (VALUES ('_01', 'Ano', 1), ('_02', 'Ne', 2)) AS a (suffix, name, valuation) WHERE type LIKE 'CA%'
                ON CONFLICT DO NOTHING;
                INSERT INTO rm_documenttype (code) VALUES ('CREDITTOOL'), ('CREDITANALYSIS') ON CONFLICT DO NOTHING;
                INSERT INTO rm_documentstatetype (code) VALUES ('ACTIVE'), ('CANCELED') ON CONFLICT DO NOTHING;");
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(Dal.ConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                connection.Open();
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i] ?? System.DBNull.Value);
                }
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Runs any SQL, including the several statements of the static constructor, and drops the
        /// scalar result.
        /// </summary>
        public static void Exec(string sql, params object[] values)
        {
            Scalar(sql, values);
        }

        public static int NewUser(string name)
        {
            // The unboxing cast holds only while iduser comes back as a 4-byte integer. A bigint
            // would make it throw InvalidCastException.
            return (int)Scalar("INSERT INTO users (name) VALUES (@p0) RETURNING iduser", name);
        }

        public static long NewFolder(string process = "SIMPLE", long relatedCtFolderId = 0)
        {
            // idpartner is fixed at 1. relatedCtFolderId 0 is the same value the folder class
            // reads for a NULL column.
            return (long)Scalar("INSERT INTO mimemexanalysisfolder (analysisprocess, idpartner, relatedctfolderid) VALUES (@p0, 1, @p1) RETURNING idfolder", process, relatedCtFolderId);
        }

        public static long NewDocument(long folderId, string type = "CREDITANALYSIS", string state = "ACTIVE")
        {
            // The cross join of the two code tables picks the type id and state id matching the
            // codes. An unknown code selects no row, so Scalar returns null and the cast to long
            // throws.
            long id = (long)Scalar(@"INSERT INTO rm_document (iddocumenttype, iddocumentstatetype)
                SELECT iddocumenttype, iddocumentstatetype FROM rm_documenttype, rm_documentstatetype
                WHERE rm_documenttype.code = @p0 AND rm_documentstatetype.code = @p1 RETURNING iddocument", type, state);
            // Every document is placed in the given folder through rm_docinfolder.
            Exec("INSERT INTO rm_docinfolder (idfolder, iddocument) VALUES (@p0, @p1)", folderId, id);
            return id;
        }

        /// <summary>A header with one of each section (characteristic LimitGcc 10, short-term cash flow in CZK).</summary>
        public static Header NewAnalysis(long folderId, long documentId, bool active = true, decimal analysisType = 2)
        {
            using (var context = Dal.CreateContext())
            {
                var header = new Header { FolderId = folderId, DocumentId = documentId, IsActive = active, AnalysisType = analysisType, CreatedBy = "test" };
                // The section objects are linked to the header only through their Header property.
                // The tests that read the sections back expect each to be saved with the header by
                // the SaveChanges below.
                new Characteristic { Header = header, LimitGcc = 10 };
                new CutOff { Header = header };
                new RedFlag { Header = header };
                new Summary { Header = header };
                new ShortTermCashFlow { Header = header, CurrencyCode = "CZK" };
                context.AddToHeaders(header);
                context.SaveChanges();
                return header;
            }
        }

        /// <summary>An answer to a question of a questionnaire without template, as the credit tool keeps them.</summary>
        public static void CtAnswer(long documentId, string type, string code, string text, string comment = null, decimal? valuation = null, bool irrelevant = false)
        {
            using (var context = Dotazniky.Bll.Bll.CreateContext())
            {
                // A questionnaire already made for the document and type is reused. This is how
                // the CTKOCriteriaAfter and CTManagment answers in the tests end up in one
                // questionnaire.
                var questionnaire = context.Questionnaires.Include(x => x.Questions).FirstOrDefault(x => x.Iddocument == documentId && x.Type == type);
                if (questionnaire == null)
                {
                    context.Questionnaires.Add(questionnaire = new Questionnaire { Iddocument = documentId, Type = type });
                }
                // Each call adds a new question with exactly one answer, so the same code twice
                // gives two questions.
                var question = new Question { Code = code, IsIrrelevant = irrelevant };
                question.Answers.Add(new Answer { Name = text, Commentvalue = comment, Valuation = valuation });
                questionnaire.Questions.Add(question);
                context.SaveChanges();
            }
        }

        /// <summary>The document's analysis questionnaire of that type, created from its templates, edited and saved.</summary>
        public static void EditQuestionnaire(long documentId, string type, System.Action<Questionnaire> edit)
        {
            using (var context = Dotazniky.Bll.Bll.CreateContext())
            {
                // The edits are saved in the same context that loaded or created the
                // questionnaire.
                edit(Dotazniky.Bll.QuestionnaireBll.GetOrCreateForId(context, documentId, type));
                context.SaveChanges();
            }
        }
    }
}
