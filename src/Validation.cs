/*
 * Checks whether a document's credit analysis is complete. Each questionnaire type in QN_TYPES
 * must have its mandatory answers filled, and separate header checks read recommendations and the
 * final result code. Answers come from SimpleAnswerInfoBll; header and cash-flow data come from
 * AnalysisBll.
 */
using System.Collections.Generic;

using NORSATIX.Isor.CreditAnalysis.DAL;
using NORSATIX.Isor.Dotazniky.Bll;
using NORSATIX.Isor.Dotazniky.DAL;

namespace NORSATIX.Isor.CreditAnalysis.Bll
{
    public class Validation
    {
        public const string SIMPLE = "SIMPLE";
        public const string NA = "N/A";

        /// <summary>
        /// IsValidAvalysis checks these in this order and reports the first failing name. Only
        /// CAFinSituationFuture gets the extra cash-flow check.
        /// </summary>
        public static string[] QN_TYPES = new string[] {
             "CABranch"
            ,"CAProprietaryStructure"
            ,"CAManagement"
            ,"CACustomers"
            ,"CASuppliers"
            ,"CAFinInstitutions"
            ,"CAFinSituationActual"
            ,"CAFinSituationFuture"
        };


        public static bool IsEvaluatedAsSimple(long IdDocument)
        {
            Header header = AnalysisBll.GetAnalysisHeaderByDocumentId(IdDocument);
            if (header != null)
            {
                // Exact, case-sensitive match against SIMPLE or N/A; a missing header gives false.
                return header.FinalResultCode == SIMPLE || header.FinalResultCode == NA;
            }

            return false;
        }
        /// <summary>
        /// Returns the first type that fails with ext true, so "CAProprietaryStructure" is returned
        /// when CABranch passes and it fails. Null means every type passed.
        /// </summary>
        public static string IsValidAvalysis(long IdDocument)
        {
            foreach (string type in QN_TYPES)
            {
                if (Validation.IsValidQuestionnaire(IdDocument, type, true) == false) { return type; }
            }
            return null;
        }

        public static bool IsValidRecommendation(long IdDocument)
        {
            Header header = AnalysisBll.GetAnalysisHeaderByDocumentId(IdDocument);
            if (header != null)
            {
                // Whitespace-only recommendations count as present.
                return(string.IsNullOrEmpty(header.Recommendations) == false);
            }

            return false;
        }
        public static bool IsValidQuestionnaire(long IdDocument, string type)
        {
            return IsValidQuestionnaire(IdDocument, type, false);
        }

        /// <summary>
        /// Answers that are optional or marked irrelevant are skipped. A mandatory answer fails
        /// when it has no valuation, or when a required comment is empty.
        /// </summary>
        public static bool IsValidQuestionnaire(long IdDocument, string type, bool ext)
        {
            List<SimpleAnswerInfo> list = SimpleAnswerInfoBll.GetList(type, IdDocument);
            foreach (SimpleAnswerInfo i in list)
            {
                if (!i.Ismandatory) { continue; }
                else if (i.IsIrrelevant) { continue; } // irrelevant questions cant be checked
                else if (i.Valuation == null) { return false; }
                else if (i.Ismandatorycomment == true && string.IsNullOrEmpty(i.Commentvalue) == true) { return false; }
            }

            // Checked after the loop, which does nothing on an empty list, so a questionnaire with
            // no answers never passes.
            if (list.Count == 0)
            {
                return false;
            }

            // With ext, a future-situation questionnaire also needs short-term cash-flow notes
            // once a currency or unit code is set. A missing cash-flow row, or one with neither
            // code set, passes.
            if (ext)
            {
                if (type == "CAFinSituationFuture")
                {
                    ShortTermCashFlow c = AnalysisBll.GetShortTermCashFlowByDocumentId(IdDocument);
                    if (c != null)
                    {
                        if (!string.IsNullOrEmpty(c.CurrencyCode) || !string.IsNullOrEmpty(c.UnitCode))
                        {
                            if (string.IsNullOrEmpty(c.Notes))
                            {
                                return false;
                            }
                        }
                    }
                }
            }

            return true;
        }
    }
}
