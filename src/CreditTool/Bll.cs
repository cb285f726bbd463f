using System.Collections.Generic;
using System.Linq;
using NORSATIX.Isor.CreditTool.DAL;

namespace NORSATIX.Isor.CreditTool.Bll
{
    public class DetailedInfoBll
    {
        /// <summary>
        /// The text of the first answer to the question in the document's credit-tool questionnaire of
        /// that type; null when there is none.
        /// </summary>
        public static string GetOneAnswer(string qnType, string questionCode, long documentId)
        {
            return GetOneNonNulllable(qnType, questionCode, documentId).AName;
        }

        /// <summary>The first answer's text and comment; never null, empty when there is no answer.</summary>
        public static DetailedInfo GetOneNonNulllable(string qnType, string questionCode, long documentId)
        {
            using (var context = Dotazniky.Bll.Bll.CreateContext())
            {
                return context.Questionnaires.Where(x => x.Iddocument == documentId && x.Type == qnType)
                    .SelectMany(x => x.Questions).Where(x => x.Code == questionCode)
                    .SelectMany(x => x.Answers).OrderBy(x => x.Idanswer)
                    .Select(x => new DetailedInfo { AName = x.Name, ACommentvalue = x.Commentvalue })
                    .FirstOrDefault() ?? new DetailedInfo();
            }
        }
    }

    public class BasicInfoBll
    {
        public static BasicInfo GetByDocumentId(long documentId)
        {
            using (var context = new CreditToolEntities())
            {
                return context.BasicInfos.FirstOrDefault(x => x.IdDocument == documentId);
            }
        }

        public static bool IsInGCC(long documentId)
        {
            return GetByDocumentId(documentId)?.Isgcc == true;
        }
    }

    public class ZadZakVyrBll
    {
        public static ZadZakVyr GetByIdDocument(long documentId)
        {
            using (var context = new CreditToolEntities())
            {
                return context.ZadZakVyrs.FirstOrDefault(x => x.IdDocument == documentId);
            }
        }
    }

    public class UcetniDataBll
    {
        /// <summary>The partner's accounting periods of that kind ("N", "Y") and year.</summary>
        public static List<UcetniData> MimemexGetUcetniData(string kind, long idPartner, int year)
        {
            using (var context = new CreditToolEntities())
            {
                return context.UcetniDatas.Where(x => x.Kind == kind && x.IdPartner == idPartner && x.Year == year).ToList();
            }
        }
    }
}
