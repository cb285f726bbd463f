/*
 * Maps the questionnaire tables. Template questions of a questionnaire type carry the answers
 * allowed for them, and each document has questionnaires whose questions may point at a template
 * question and hold their own answers. Every ForeignKey on a collection names the key column on
 * the child side. QuestionnaireBll builds a questionnaire from the templates of its type and
 * copies one between documents, while DetailedInfoBll and SimpleAnswerInfoBll read a question's
 * first answer by lowest Idanswer.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using NORSATIX.Isor.CreditAnalysis.DAL;

namespace NORSATIX.Isor.Dotazniky.DAL
{
    /// <summary>The questionnaires: templates per questionnaire type, and each document's questionnaires.</summary>
    public class DotaznikyEntities : IsorContext
    {
        public DbSet<Templatequestion> Templatequestions { get; set; }
        public DbSet<Templateanswer> Templateanswers { get; set; }
        public DbSet<Questionnaire> Questionnaires { get; set; }
        public DbSet<Question> Questions { get; set; }
        public DbSet<Answer> Answers { get; set; }

        /// <summary>
        /// The row is marked for removal and goes only at the next SaveChanges.
        /// </summary>
        public void DeleteObject(object entity)
        {
            Remove(entity);
        }
    }

    /// <summary>A question of a questionnaire type, with the answers that can be given to it.</summary>
    public class Templatequestion
    {
        [Key]
        public long Idtemplatequestion { get; set; }
        /// <summary>
        /// GetOrCreateForDocument matches templates to a questionnaire's Type through this value.
        /// </summary>
        public string Type { get; set; }
        public string Code { get; set; }
        public bool Ismandatory { get; set; }
        public bool? Ismandatorycomment { get; set; }
        /// <summary>
        /// Names Templateanswer.Idtemplatequestion as the key that links a template answer to its
        /// template question.
        /// </summary>
        [ForeignKey("Idtemplatequestion")]
        public ICollection<Templateanswer> Templateanswers { get; set; } = new HashSet<Templateanswer>();
    }

    public class Templateanswer
    {
        [Key]
        public long Idtemplateanswer { get; set; }
        public long Idtemplatequestion { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// TemplateAnswerBll finds a template answer by its question together with this valuation.
        /// </summary>
        public decimal? Valuation { get; set; }
    }

    /// <summary>A document's questionnaire of one type.</summary>
    public class Questionnaire
    {
        [Key]
        public long Idquestionnaire { get; set; }
        /// <summary>
        /// Nothing here keeps document and type unique. The example adds four questionnaires of two
        /// types to one document, and the readers search across every matching questionnaire.
        /// </summary>
        public long Iddocument { get; set; }
        public string Type { get; set; }
        public string Note { get; set; }
        [ForeignKey("Idquestionnaire")]
        public ICollection<Question> Questions { get; set; } = new HashSet<Question>();
    }

    public class Question
    {
        [Key]
        public long Idquestion { get; set; }
        public long Idquestionnaire { get; set; }
        /// <summary>
        /// Nullable, because questions built without a template, as in the example, have none.
        /// </summary>
        public long? Idtemplatequestion { get; set; }
        [ForeignKey("Idtemplatequestion")]
        public Templatequestion Templatequestion { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// NewVersion carries this flag over into the copied question.
        /// </summary>
        public bool IsIrrelevant { get; set; }
        [ForeignKey("Idquestion")]
        public ICollection<Answer> Answers { get; set; } = new HashSet<Answer>();
    }

    public class Answer
    {
        [Key]
        public long Idanswer { get; set; }
        /// <summary>
        /// Within a question, the answer with the lowest Idanswer is the one the readers treat as
        /// first.
        /// </summary>
        public long Idquestion { get; set; }
        public string Name { get; set; }
        public decimal? Valuation { get; set; }
        public string Commentvalue { get; set; }
    }

    /// <summary>A question of a document's questionnaire as validation sees it.</summary>
    public class SimpleAnswerInfo
    {
        /// <summary>
        /// Ismandatory and Ismandatorycomment come from the template question; Valuation and
        /// Commentvalue come from the first answer and are null when the question is unanswered.
        /// </summary>
        public bool Ismandatory { get; set; }
        public bool? Ismandatorycomment { get; set; }
        public bool IsIrrelevant { get; set; }
        public decimal? Valuation { get; set; }
        public string Commentvalue { get; set; }
    }
}
