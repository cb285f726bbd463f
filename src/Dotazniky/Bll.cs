using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using NORSATIX.Isor.Dotazniky.DAL;

namespace NORSATIX.Isor.Dotazniky.Bll
{
    public class Bll
    {
        public static DotaznikyEntities CreateContext()
        {
            return new DotaznikyEntities();
        }
    }

    public class QuestionnaireBll
    {
        public static Questionnaire GetOrCreateForId(DotaznikyEntities context, long documentId, string type)
        {
            return GetOrCreateForDocument(context, documentId, type);
        }

        /// <summary>
        /// The document's questionnaire of that type with its questions, answers and templates. When it
        /// is missing, it is created in the context (saved with it) with a question per template question
        /// of the type; null when the type has no template.
        /// </summary>
        public static Questionnaire GetOrCreateForDocument(DotaznikyEntities context, long documentId, string type)
        {
            Questionnaire questionnaire = context.Questionnaires
                .Include(x => x.Questions).ThenInclude(x => x.Answers)
                .Include(x => x.Questions).ThenInclude(x => x.Templatequestion).ThenInclude(x => x.Templateanswers)
                .FirstOrDefault(x => x.Iddocument == documentId && x.Type == type);
            if (questionnaire != null)
            {
                return questionnaire;
            }

            var templates = context.Templatequestions.Include(x => x.Templateanswers).Where(x => x.Type == type).ToList();
            if (templates.Count == 0)
            {
                return null;
            }

            questionnaire = new Questionnaire { Iddocument = documentId, Type = type };
            foreach (var template in templates)
            {
                questionnaire.Questions.Add(new Question { Code = template.Code, Templatequestion = template });
            }
            context.Questionnaires.Add(questionnaire);
            return questionnaire;
        }

        /// <summary>
        /// Copies the questionnaire of that type, with its note, its questions' irrelevance and their
        /// answers, from one document to another; nothing when the first document has none.
        /// </summary>
        public static void NewVersion(string type, long fromDocumentId, long toDocumentId, long userId, string userName)
        {
            using (var context = Bll.CreateContext())
            {
                var source = context.Questionnaires.AsNoTracking().Include(x => x.Questions).ThenInclude(x => x.Answers)
                    .FirstOrDefault(x => x.Iddocument == fromDocumentId && x.Type == type);
                if (source == null)
                {
                    return;
                }

                var copy = new Questionnaire { Iddocument = toDocumentId, Type = type, Note = source.Note };
                foreach (var question in source.Questions)
                {
                    var questionCopy = new Question { Code = question.Code, Idtemplatequestion = question.Idtemplatequestion, IsIrrelevant = question.IsIrrelevant };
                    foreach (var answer in question.Answers)
                    {
                        questionCopy.Answers.Add(new Answer { Name = answer.Name, Valuation = answer.Valuation, Commentvalue = answer.Commentvalue });
                    }
                    copy.Questions.Add(questionCopy);
                }
                context.Questionnaires.Add(copy);
                context.SaveChanges();
            }
        }
    }

    public class TemplateAnswerBll
    {
        public static Templateanswer GetByTemplateQuestionAndValuation(DotaznikyEntities context, long idTemplateQuestion, decimal? valuation)
        {
            return context.Templateanswers.FirstOrDefault(x => x.Idtemplatequestion == idTemplateQuestion && x.Valuation == valuation);
        }
    }

    public class AnswerBll
    {
        public static Answer CreateAnswerFromTemplate(Templateanswer template)
        {
            var answer = new Answer();
            UpdateAnswerFromTemplate2(ref answer, template);
            return answer;
        }

        /// <summary>The answer takes the template answer's text and valuation; no template leaves it without them.</summary>
        public static void UpdateAnswerFromTemplate2(ref Answer answer, Templateanswer template)
        {
            answer.Name = template?.Name;
            answer.Valuation = template?.Valuation;
        }
    }

    public class SimpleAnswerInfoBll
    {
        /// <summary>
        /// A row per question of the document's questionnaire of that type: the question's mandatory
        /// flags and irrelevance, and its first answer's valuation and comment (null when unanswered).
        /// </summary>
        public static List<SimpleAnswerInfo> GetList(string type, long documentId)
        {
            using (var context = Bll.CreateContext())
            {
                return context.Questionnaires.Where(x => x.Iddocument == documentId && x.Type == type)
                    .SelectMany(x => x.Questions)
                    .Select(x => new SimpleAnswerInfo
                    {
                        Ismandatory = x.Templatequestion.Ismandatory,
                        Ismandatorycomment = x.Templatequestion.Ismandatorycomment,
                        IsIrrelevant = x.IsIrrelevant,
                        Valuation = x.Answers.OrderBy(a => a.Idanswer).Select(a => a.Valuation).FirstOrDefault(),
                        Commentvalue = x.Answers.OrderBy(a => a.Idanswer).Select(a => a.Commentvalue).FirstOrDefault()
                    })
                    .ToList();
            }
        }
    }
}
