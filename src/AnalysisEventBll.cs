using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.EntityFrameworkCore;

using cz.belletix.db;
using cz.belletix.ISRCorporateBase;

using NORSATIX.Isor.CreditAnalysis.DAL;
using NORSATIX.Isor.CreditAnalysis.Common;
using NORSATIX.Isor.Common.Services;

using NORSATIX.Isor.Dotazniky.DAL;
using NORSATIX.Isor.Dotazniky.Bll;

using NORSATIX.Isor.CreditTool.DAL;
using NORSATIX.Isor.CreditTool.Bll;

namespace NORSATIX.Isor.CreditAnalysis.Bll
{
    /// <summary>
    /// All members are static and the class holds no fields, so each call works only on the
    /// arguments it gets or the contexts it opens itself.
    /// </summary>
    public class AnalysisEventBll
    {
        #region Converting strings to values
        /// <summary>
        /// Turns an answer text into a nullable flag: null stays null, and only the exact text
        /// "Ano" gives true. The comparison is ordinal and case-sensitive, so "ano", an empty
        /// string or any other text gives false.
        /// </summary>
        protected static bool? GetBooleanOrNull(string value)
        {
            if (value == null)
                return null;
            if (value.Equals("Ano"))
                return true;
            return false;
        }

        /// <summary>
        /// Missing or unparsable text gives null instead of an exception. Decimal.TryParse uses the
        /// current thread culture, so the decimal and group separators it accepts follow that
        /// culture.
        /// </summary>
        protected static decimal? GetDecimalOrNull(string value)
        {
            if (value == null)
                return null;
            decimal result;
            if (Decimal.TryParse(value, out result))
                return result;
            return null;
        }
        #endregion

        #region Updates for specific CA document

        /// <summary>
        /// Fills a characteristic record from the "CTSegmentationAnalyze" answers of the CT
        /// document idDocument and from the precomputed simpleInfo. The record is changed in place
        /// and is not saved here; saving is left to the caller's context.
        /// </summary>
        public static void UpdateCharacteristicFromCT(Characteristic data, long idDocument, long idPartner,
            AnalysisSimpleInfo simpleInfo)
        {
            // Both limits stay null when the answer is missing or is not a number.
            data.LimitGcc = GetDecimalOrNull(DetailedInfoBll.GetOneAnswer("CTSegmentationAnalyze", "CTLimitGCC", idDocument));
            data.LimitClient = GetDecimalOrNull(DetailedInfoBll.GetOneAnswer("CTSegmentationAnalyze", "CTLimitPerClient", idDocument));

            // Only the pregrading of the active rating model is kept. The other model's pregrading
            // and rating are nulled, so a record refilled after a model change does not hold both
            // sets. Neither branch writes a new rating value.
            if (simpleInfo.RatingModel == "SE")
            {
                data.Pregrading = null;
                data.Rating = null;
                data.PregradingSe = simpleInfo.PregradingSE;
            }
            else
            {
                data.PregradingSe = null;
                data.RatingSe = null;
                data.Pregrading = simpleInfo.Pregrading;
            }

            data.RatingModel = simpleInfo.RatingModel;
            data.BusinessHistory = GetDecimalOrNull(DetailedInfoBll.GetOneAnswer("CTSegmentationAnalyze", "CTYearsHistory", idDocument));

            // Missing ratios from simpleInfo are stored as 0, so after this method none of these
            // five fields is null.
            data.PlsOver30Y = simpleInfo.PlsOver30Y ?? 0;
            data.PlsOver30Actual = simpleInfo.PlsOver30Actual ?? 0;
            data.Indebtedness = simpleInfo.Indebtedness ?? 0;
            data.LiquidityY = simpleInfo.LiquidityY ?? 0;
            data.LiquidityY1 = simpleInfo.LiquidityY1 ?? 0;


            data.LoanMaturity = GetDecimalOrNull(DetailedInfoBll.GetOneAnswer("CTSegmentationAnalyze", "CTMaturityLoan", idDocument));
            data.CollateralWcv = GetDecimalOrNull(DetailedInfoBll.GetOneAnswer("CTSegmentationAnalyze", "CTWCVSecurity", idDocument));

            // Loan maturity falls back to 0 when the answer is missing or unparsable. The WCV
            // collateral just above has no such fallback and may stay null.
            if (!(data.LoanMaturity.HasValue))
            {
                data.LoanMaturity = 0;
            }

            // The report dates are copied as they are, including nulls.
            data.FinancialReportDate = simpleInfo.FinancialReportDate;
            data.FinancialReportDateY = simpleInfo.FinancialReportDateY;
            data.FinancialReportDateY1 = simpleInfo.FinancialReportDateY1;
            
        }

        /// <summary>
        /// Builds a "from - to" season text for a partner from the accounting data. It first
        /// queries with flag "N" for the given year. Only when that query does not return exactly
        /// one row does it retry with flag "Y" for the following year. For example, year Y with
        /// zero or two "N" rows leads to a query for "Y" and Y+1. The result is null when neither
        /// query gives exactly one non-null row.
        /// </summary>
        static string GetUcetniDataString(long idPartner, int year)
        {
            const string Format = "{0:dd.MM.yyyy} - {1:dd.MM.yyy}";
            string result = null;
            
            var uds = UcetniDataBll.MimemexGetUcetniData("N", idPartner, year);
            // A count of exactly one is required. Both an empty list and several rows lead to the
            // retry, but a single null row ends with null and no retry.
            if (uds.Count == 1)
            {
                if (uds[0] != null)
                {
                    result = string.Format(Format, uds[0].MimemexSeasonFrom, uds[0].MimemexSeasonTo);
                }
            }
            else
            {
                uds = UcetniDataBll.MimemexGetUcetniData("Y", idPartner, year + 1);
                if (uds.Count == 1)
                {
                    if (uds[0] != null)
                    {
                        result = string.Format(Format, uds[0].MimemexSeasonFrom, uds[0].MimemexSeasonTo);
                    }
                }
            }
            
            return result;
        }
        /// <summary>
        /// Copies cut-off criteria from the CT document into the record. Answers from the
        /// segmentation section are stored as raw text. Items that also carry a note are read with
        /// GetOneNonNulllable, and AName and ACommentvalue are read from its result with no null
        /// check.
        /// </summary>
        public static void UpdateCuttOffFromCT(CutOff data, long idDocument)
        {
            DetailedInfo detailedInfo = null;

            // These segmentation answers keep their text form; only the KO-criteria items below
            // are turned into flags.
            data.GccConsolidationCt = DetailedInfoBll.GetOneAnswer("CTSegmentationAnalyze", "CTGCCConsolidation", idDocument);
            data.GccMemberCt = DetailedInfoBll.GetOneAnswer("CTSegmentationAnalyze", "CTGCCPerson", idDocument);
            detailedInfo = DetailedInfoBll.GetOneNonNulllable("CTSegmentationAnalyze", "CTNegatCRUive", idDocument);
            data.CruNegativeCt = detailedInfo.AName;
            data.CruNegativeNoteCt = detailedInfo.ACommentvalue;
            data.TradeFinanceCt = DetailedInfoBll.GetOneAnswer("CTSegmentationAnalyze", "CTFinancialTrade", idDocument);
            data.ClientStartUpCt = DetailedInfoBll.GetOneAnswer("CTSegmentationAnalyze", "CTStartUp", idDocument);
            data.FinancingRequestCt = DetailedInfoBll.GetOneAnswer("CTSegmentationAnalyze", "CTMaxRequest", idDocument);
            detailedInfo = DetailedInfoBll.GetOneNonNulllable("CTKOCriteriaAfter", "RegionalFC", idDocument);
            // The KO-criteria answers go through GetBooleanOrNull, so "Ano" gives true, any other
            // text gives false and a missing answer gives null. Each note is copied alongside its
            // flag.
            data.RegionalFc = GetBooleanOrNull(detailedInfo.AName);
            data.RegionalFcNote = detailedInfo.ACommentvalue;
            detailedInfo = DetailedInfoBll.GetOneNonNulllable("CTKOCriteriaAfter", "Equipment", idDocument);
            data.Equipment = GetBooleanOrNull(detailedInfo.AName);
            data.EquipmentNote = detailedInfo.ACommentvalue;
            // The "Rear" item of the CT document fills the ActivityFacility pair.
            detailedInfo = DetailedInfoBll.GetOneNonNulllable("CTKOCriteriaAfter", "Rear", idDocument);
            data.ActivityFacility = GetBooleanOrNull(detailedInfo.AName);
            data.ActivityFacilityNote = detailedInfo.ACommentvalue;
        }

        /// <summary>
        /// Copies six red-flag items from the "CTRedFlags" section. Each item fills a value and a
        /// note property, both kept as raw text with no conversion.
        /// </summary>
        public static void UpdateRedFlagsFromCT(RedFlag data, long idDocument)
        {
            DetailedInfo detailedInfo = null;

            detailedInfo = DetailedInfoBll.GetOneNonNulllable("CTRedFlags", "CTChangePlace", idDocument);
            data.ChangeHqCt = detailedInfo.AName;
            data.ChangeHqNoteCt = detailedInfo.ACommentvalue;

            detailedInfo = DetailedInfoBll.GetOneNonNulllable("CTRedFlags", "CTPerson", idDocument);
            data.ChangePersonCt = detailedInfo.AName;
            data.ChangePersonNoteCt = detailedInfo.ACommentvalue;

            detailedInfo = DetailedInfoBll.GetOneNonNulllable("CTRedFlags", "CTChangeManagement", idDocument);
            data.ChangeManagementCt = detailedInfo.AName;
            data.ChangeManagementNoteCt = detailedInfo.ACommentvalue;

            detailedInfo = DetailedInfoBll.GetOneNonNulllable("CTRedFlags", "CTGCCMulti", idDocument);
            data.MoreGccMembersCt = detailedInfo.AName;
            data.MoreGccMembersNoteCt = detailedInfo.ACommentvalue;

            detailedInfo = DetailedInfoBll.GetOneNonNulllable("CTRedFlags", "CTPersonalPujcka", idDocument);
            data.RepaymentLoansCt = detailedInfo.AName;
            data.RepaymentLoansNoteCt = detailedInfo.ACommentvalue;

            detailedInfo = DetailedInfoBll.GetOneNonNulllable("CTRedFlags", "CTBadCredit", idDocument);
            data.CreditSalesCt = detailedInfo.AName;
            data.CreditSalesNoteCt = detailedInfo.ACommentvalue;            
        }
        #endregion

        #region Creating analysis
        
        // This funcion also updates existing analysis if needed
        public static long CreateAnalysis(long folderId, long documentId, long userId, DBLib db, DBLib wf, bool update, AnalysisSimpleInfo simpleInfo)
        {
            // The context is disposed when the call returns. All SaveChanges calls inside the
            // inner overload have finished by then.
            using (var context = Dal.CreateContext())
            {
                return CreateAnalysis(context, folderId, documentId, userId, db, wf, update, simpleInfo);                
            }
        }

        // This funcion also updates existing analysis if needed
        public static long CreateAnalysis(CaEntities context, long folderId, long documentId, long userId, DBLib db, DBLib wf, bool update,
            AnalysisSimpleInfo simpleInfo)
        {
            context.CheckContext();

            // Convert.ToInt32 throws an OverflowException for ids outside the int range. The user
            // name fetched here is stamped into every Created or Modified field set below.
            var user = UserDirectory.GetUser(Convert.ToInt32(userId));
            var userName = user.Name;

            // The folder supplies the related CT, the partner id and the AnalysisProcess value
            // that picks the branch below. It is saved on its own through its Save method, not
            // through the entity context.
            isrMimemexAnalysisFolder folder = new isrMimemexAnalysisFolder(db, wf, folderId);

            // Hlavicka
            var header = AnalysisBll.GetFullAnalysisHeaderByDocumentId(context, documentId);
            // An existing header for the document is reused. This is what lets repeated calls
            // update an analysis rather than create a second header. A new header is only
            // registered with the context here and gets its key at the first SaveChanges.
            if (header == null)
            {
                // Create new header
                header = new Header();
                header.FolderId = folderId;
                header.DocumentId = documentId;
                header.CreatedBy = userName;
                header.CreatedById = userId;

                context.AddToHeaders(header);
            }
                

            // najit nejaktivnejsi CT
            var ct = folder.GetRelatedCT();
            // The later checks treat long.MinValue as "no CT document". In that case no section
            // records are created or filled, and only the header is saved.
            var ctDoc = AnalysisBll.GetActiveCTIdDocument(db, ct);

            BasicInfo basicInfo = BasicInfoBll.GetByDocumentId(ctDoc);

            if (basicInfo != null)
            {
                // Isgcc is compared with true, so both null and false skip the update. When it is
                // true, the folder gets the GCC id and the "Y" flag and is saved at once, before
                // the branch below can return -1.
                if (basicInfo.Isgcc == true)
                {
                    folder.GccId = basicInfo.Gcc;
                    folder.IsGcc = "Y";
                    folder.Save(userId, userName);
                }
            }


            if (ctDoc != long.MinValue)
            {
                // In the SIMPLE branch, each of the four sections is taken from the header's
                // navigation property or created and linked to the header. Linking is how new
                // records reach the context. New records get the Created stamp and existing ones
                // the Modified stamp.
                if (folder.AnalysisProcess == "SIMPLE")
                {
                    // create characteristic
                    var characteristic = header.Characteristic;
                    if (characteristic == null)
                    {
                        characteristic = new Characteristic();
                        characteristic.Header = header;
                        
                        characteristic.CreatedBy = userName;
                        characteristic.CreatedById = userId;
                    }
                    else
                    {
                        characteristic.ModifiedBy = userName;
                        characteristic.ModifiedById = userId;
                    }

                    var cutOff = header.CutOff;
                    if (cutOff == null)
                    {
                        cutOff = new CutOff();
                        cutOff.Header = header;
                        
                        cutOff.CreatedBy = userName;
                        cutOff.CreatedById = userId;
                    }
                    else
                    {
                        cutOff.ModifiedBy = userName;
                        cutOff.ModifiedById = userId;
                    }

                    var redFlag = header.RedFlag;
                    if (redFlag == null)
                    {
                        redFlag = new RedFlag();
                        redFlag.Header = header;
                        
                        redFlag.CreatedBy = userName;
                        redFlag.CreatedById = userId;
                    }
                    else
                    {
                        redFlag.ModifiedBy = userName;
                        redFlag.ModifiedById = userId;
                    }

                    var summary = header.Summary;
                    if (summary == null)
                    {
                        summary = new Summary();
                        summary.Header = header;
                        
                        summary.CreatedBy = userName;
                        summary.CreatedById = userId;
                    }
                    else
                    {
                        summary.ModifiedBy = userName;
                        summary.ModifiedById = userId;
                    }

                    // Only three sections are filled from the CT document. The summary gets
                    // nothing here beyond its link and stamps.
                    UpdateCuttOffFromCT(cutOff, ctDoc);
                    UpdateCharacteristicFromCT(characteristic, ctDoc, folder.IdPartner, simpleInfo);
                    UpdateRedFlagsFromCT(redFlag, ctDoc);
                }
                else if (folder.AnalysisProcess == "STANDART" || folder.AnalysisProcess == "EXTENDED")
                {
                    //Short term cashflow
                    var shortTermCashFlow = AnalysisBll.GetShortTermCashFlowByDocumentId(context, documentId);
                    // The short-term cash flow is queried by document id rather than read from the
                    // header, and a new one is linked to the header the same way as the SIMPLE
                    // sections.
                    if (shortTermCashFlow == null)
                    {
                        shortTermCashFlow = new ShortTermCashFlow();
                        shortTermCashFlow.Header = header;
                        
                        shortTermCashFlow.CreatedBy = userName;
                        shortTermCashFlow.CreatedById = userId;
                    }
                    else
                    {
                        shortTermCashFlow.ModifiedBy = userName;
                        shortTermCashFlow.ModifiedById = userId;
                    }

                    // Questionnaires are touched only when update is set. They live in their own
                    // context, which is saved before the analysis context below. A failure in the
                    // later save therefore does not undo them.
                    if (update)
                    {
                        // Undocumented feature - Copy managment questionnaire,
                        // Copy branch when is local, do not create it otherwise
                        // Copy propretiary structure when is in group
                        using (var dContext = Dotazniky.Bll.Bll.CreateContext())
                        {
                            // This call also writes the management note onto the header. That
                            // change is persisted by the analysis context's SaveChanges that
                            // follows.
                            CreateExtended(dContext, folderId, documentId, ctDoc, header);
                            dContext.SaveChanges();
                        }

                    }
                }
                else
                {
                    // Returning here skips both SaveChanges calls, so nothing added to the context
                    // by this call is written by it. The folder's GCC update above has already
                    // been saved.
                    return -1; // Unknown analysis type
                }
            }

            // This first save writes the header and any new section records and assigns their
            // keys.
            context.SaveChanges();

            // After the first save, the SIMPLE sections are read again by document id. Each one
            // found gets Dummy set to "X", and a second SaveChanges writes that change. A section
            // that is not found is skipped.
            if (ctDoc != long.MinValue)
            {
                if (folder.AnalysisProcess == "SIMPLE")
                {
                    // create characteristic
                    var characteristic = AnalysisBll.GetCharacteristicByDocumentId(context, documentId);
                    if (characteristic != null)
                    {
                        characteristic.Dummy = "X";
                    }

                    var cutOff = AnalysisBll.GetCutOffByDocumentId(context, documentId);
                    if (cutOff != null)
                    {
                        cutOff.Dummy = "X";
                    }

                    var redFlag = AnalysisBll.GetRedFlagByDocumentId(context, documentId);
                    if (redFlag != null)
                    {
                        redFlag.Dummy = "X";
                    }

                    var summary = AnalysisBll.GetSummaryByDocumentId(context, documentId);
                    if (summary != null)
                    {
                        summary.Dummy = "X";
                    }

                    context.SaveChanges();
                }
            }
            
            // This is the header's key as set after SaveChanges. It is returned even when no CT
            // document was found.
            return header.IdHeader;
        }

        /// <summary>
        /// Copies nine answers from the CT "CTManagment" questionnaire into the analysis
        /// "CAManagement" questionnaire, pairing questions by code, and then copies the CT
        /// questionnaire's note onto the header. The CT questionnaire is looked up by document,
        /// while the analysis questionnaire is looked up by id.
        /// </summary>
        private static void CopyManagementQuestionnaire(DotaznikyEntities context, long folderId, long documentId, long ctDocumentId, Header header)
        {
            Questionnaire managementCt = QuestionnaireBll.GetOrCreateForDocument(context, ctDocumentId, "CTManagment");
            Questionnaire managementCa = QuestionnaireBll.GetOrCreateForId(context, documentId, "CAManagement");

            // Timecontrol
            CopyQuestion(context, managementCt, managementCa, "CTManagementTime", "CAManagement_01");
            // Owners
            CopyQuestion(context, managementCt, managementCa, "CTManagementPovest", "CAManagement_02");
            // Structure
            CopyQuestion(context, managementCt, managementCa, "CTStructure", "CAManagement_03");
            // Engagement in business
            CopyQuestion(context, managementCt, managementCa, "CTManagementAngazovanost", "CAManagement_04");
            // Professional skills
            CopyQuestion(context, managementCt, managementCa, "CTProfessional", "CAManagement_05");
            // Strategy
            CopyQuestion(context, managementCt, managementCa, "CTStrategy", "CAManagement_06");
            // Planning
            CopyQuestion(context, managementCt, managementCa, "CTPlaning", "CAManagement_07");
            // Internal/external audits
            CopyQuestion(context, managementCt, managementCa, "CTAudits", "CAManagement_08");
            // Accuracy
            CopyQuestion(context, managementCt, managementCa, "CTPresnost", "CAManagement_09");
            // Note
            header.ManagementNote = managementCt.Note;


        }

        /// <summary>
        /// Copies one question's state from the CT questionnaire to the analysis questionnaire,
        /// matching by code. If either question is missing, nothing changes. An irrelevant CT
        /// question only marks the target irrelevant and leaves its answers as they are. Otherwise
        /// the target becomes relevant and its first answer is aligned with the CT's first answer
        /// through a template answer of the same valuation. For example, CT valuation 3 picks the
        /// analysis template answer with valuation 3.
        /// </summary>
        private static void CopyQuestion(DotaznikyEntities context, Questionnaire ct, Questionnaire ca, string ctName, string caName)
        {
            Question ctQuestion = ct.Questions.Where(x => x.Code == ctName).FirstOrDefault();
            Question caQuestion = ca.Questions.Where(x => x.Code == caName).FirstOrDefault();

            if (ctQuestion != null && caQuestion != null)
            {
                if (ctQuestion.IsIrrelevant)
                {
                    caQuestion.IsIrrelevant = true;
                }
                else
                {
                    var ctAnswer = ctQuestion.Answers.FirstOrDefault();
                    var caAnswer = caQuestion.Answers.FirstOrDefault();

                    caQuestion.IsIrrelevant = false;

                    if (ctAnswer != null)
                    {
                        var caTemplateAnswer = TemplateAnswerBll.GetByTemplateQuestionAndValuation(context, caQuestion.Templatequestion.Idtemplatequestion, ctAnswer.Valuation);
                        // A new answer is created only when the target has none and a template
                        // answer matched. An existing first answer is updated instead and never
                        // duplicated.
                        if (caAnswer == null && caTemplateAnswer != null)
                        {
                            caAnswer = AnswerBll.CreateAnswerFromTemplate(caTemplateAnswer);
                            caQuestion.Answers.Add(caAnswer);
                        }

                        if (caAnswer != null)
                        {
                            AnswerBll.UpdateAnswerFromTemplate2(ref caAnswer, caTemplateAnswer);
                            // The comment text is carried over from the CT answer, regardless of
                            // which template answer was matched.
                            caAnswer.Commentvalue = ctAnswer.Commentvalue;
                        }                      
                    }
                    else if (caAnswer != null)
                    {
                        // When the CT question has no answer, only the target's first answer is
                        // deleted.
                        context.DeleteObject(caAnswer);
                    }
                }
            }
        }

        /// <summary>
        /// Adjusts the analysis questionnaires to the CT document's facts. Whether the client is in
        /// a GCC decides the relevance of certain proprietary-structure, customer and supplier
        /// questions. The ZadZakVyr record decides the branch-network answers. The management
        /// questionnaire is copied last.
        /// </summary>
        private static void CreateExtended(DotaznikyEntities context, long folderId, long documentId, long ctDocumentId, Header header)
        {
            bool isGCC = BasicInfoBll.IsInGCC(ctDocumentId);
            bool isOutsource = false;
            bool zadZakVyrExists = false;
            ZadZakVyr zadZakVyr = ZadZakVyrBll.GetByIdDocument(ctDocumentId);
            
            if (zadZakVyr != null)
            {
                zadZakVyrExists = true;
                // Only the exact value "Y" counts as outsourced. Any other value, including null,
                // leaves isOutsource false.
                if (zadZakVyr.ZakazovaVyroba == "Y")
                {
                    isOutsource = true;
                }
            }

            Questionnaire branchNetwork = null;
            Question question;

            // Branch network, branch outsourcing
            // Absence of ZadZakVyr is plausible signal that it is in group. In that case, do nothing.
            if (zadZakVyrExists)
            {
                // Without a ZadZakVyr record the branch questionnaire is not requested at all, so
                // it is neither created nor changed.
                branchNetwork = QuestionnaireBll.GetOrCreateForId(context, documentId, "CABranch");
                if (branchNetwork != null)
                {
                    question = branchNetwork.Questions.Where(x => x.Code == "CABranch_03").FirstOrDefault();
                    if (question != null)
                    {
                        Templateanswer tmpAns;

                        // CABranch_03 receives answer _01 for outsourced production and _02
                        // otherwise. Its first answer takes it; one is added only when it has none.
                        if (isOutsource)
                        {
                            tmpAns = question.Templatequestion.Templateanswers.Where(x => x.Code == "CABranch_03_01").FirstOrDefault();
                            if (tmpAns != null)
                            {
                                var ans = question.Answers.FirstOrDefault();
                                if (ans == null)
                                {
                                    ans = AnswerBll.CreateAnswerFromTemplate(tmpAns);
                                    question.Answers.Add(ans);
                                }
                                // An existing answer is rewritten from the chosen template. A
                                // change in outsourcing status therefore flips the answer on the
                                // next update instead of adding a second one.
                                AnswerBll.UpdateAnswerFromTemplate2(ref ans, tmpAns);
                            }
                        }
                        else
                        {
                            tmpAns = question.Templatequestion.Templateanswers.Where(x => x.Code == "CABranch_03_02").FirstOrDefault();
                            if (tmpAns != null)
                            {
                                var ans = question.Answers.FirstOrDefault();
                                if (ans == null)
                                {
                                    ans = AnswerBll.CreateAnswerFromTemplate(tmpAns);
                                    question.Answers.Add(ans);
                                }
                                AnswerBll.UpdateAnswerFromTemplate2(ref ans, tmpAns);
                            }
                        }
                    }

                    question = branchNetwork.Questions.Where(x => x.Code == "CABranch_04").FirstOrDefault();
                    if (question != null)
                    {
                        // Questions _04 and _05 are relevant only for outsourced production. For
                        // example, ZakazovaVyroba "N" makes both irrelevant.
                        question.IsIrrelevant = !isOutsource;
                    }

                    question = branchNetwork.Questions.Where(x => x.Code == "CABranch_05").FirstOrDefault();
                    if (question != null)
                    {
                        question.IsIrrelevant = !isOutsource;
                    }
                }
            }

            // Proprietary structure
            Questionnaire proprietaryStructure = QuestionnaireBll.GetOrCreateForId(context, documentId, "CAProprietaryStructure");
            if (proprietaryStructure != null)
            {
                question = proprietaryStructure.Questions.Where(x => x.Code == "CAProprietaryStructure_08").FirstOrDefault();
                if (question != null)
                {
                    // Relevance is set in both directions, so a later update after a change in GCC
                    // membership reverses an earlier marking.
                    question.IsIrrelevant = !isGCC;
                }

                question = proprietaryStructure.Questions.Where(x => x.Code == "CAProprietaryStructure_09").FirstOrDefault();
                if (question != null)
                {
                    question.IsIrrelevant = !isGCC;
                }

                question = proprietaryStructure.Questions.Where(x => x.Code == "CAProprietaryStructure_10").FirstOrDefault();
                if (question != null)
                {
                    question.IsIrrelevant = !isGCC;
                }

                question = proprietaryStructure.Questions.Where(x => x.Code == "CAProprietaryStructure_11").FirstOrDefault();
                if (question != null)
                {
                    question.IsIrrelevant = !isGCC;
                }
            }

            // Customers
            Questionnaire customers = QuestionnaireBll.GetOrCreateForId(context, documentId, "CACustomers");
            if (customers != null)
            {
                // Customer questions _09 and _10 follow the same GCC rule as the
                // proprietary-structure questions above.
                question = customers.Questions.Where(x => x.Code == "CACustomers_09").FirstOrDefault();
                if (question != null)
                {
                    question.IsIrrelevant = !isGCC;
                }

                question = customers.Questions.Where(x => x.Code == "CACustomers_10").FirstOrDefault();
                if (question != null)
                {
                    question.IsIrrelevant = !isGCC;
                }
            }

            // Suppliers
            Questionnaire suppliers = QuestionnaireBll.GetOrCreateForId(context, documentId, "CASuppliers");
            if (suppliers != null)
            {
                // Supplier questions _07 and _08 follow the same GCC rule.
                question = suppliers.Questions.Where(x => x.Code == "CASuppliers_07").FirstOrDefault();
                if (question != null)
                {
                    question.IsIrrelevant = !isGCC;
                }

                question = suppliers.Questions.Where(x => x.Code == "CASuppliers_08").FirstOrDefault();
                if (question != null)
                {
                    question.IsIrrelevant = !isGCC;
                }
            }

            // Management
            CopyManagementQuestionnaire(context, folderId, documentId, ctDocumentId, header);
        }

        #endregion

        #region Saving parts of analysis

        /// <summary>
        /// Opens a context only for this call and returns the id of the stored header.
        /// </summary>
        public static long SaveHeader(Header header, long userId)
        {
            using (var context = Dal.CreateContext())
            {
                return SaveHeader(context, header, userId);
            }
        }

        /// <summary>
        /// Loads the stored header with the same IdHeader and copies the passed values onto it with
        /// UpdateAttributesCA. It then stamps the modifier and saves. The result of FirstOrDefault
        /// is used directly, so a header with that id must already exist.
        /// </summary>
        public static long SaveHeader(CaEntities context, Header header, long userId)
        {
            context.CheckContext();

            var user = UserDirectory.GetUser(Convert.ToInt32(userId));
            var userName = user.Name;

            var headerDb = (from result in context.Headers 
                          where result.IdHeader == header.IdHeader
                          select result).FirstOrDefault();

            headerDb.UpdateAttributesCA(header);
            
            headerDb.ModifiedById = userId;
            headerDb.ModifiedBy = userName;
            context.SaveChanges();

            return headerDb.IdHeader;
        }


        public static long SaveCharacteristic(Characteristic characteristic, long userId)
        {
            using (var context = Dal.CreateContext())
            {
                return SaveCharacteristic(context, characteristic, userId);
            }
        }

        public static long SaveCharacteristic(CaEntities context, Characteristic characteristic, long userId)
        {
            context.CheckContext();

            var user = UserDirectory.GetUser(Convert.ToInt32(userId));
            var userName = user.Name;

            // Include("Header") loads the parent header together with the row, so it is available
            // while the attributes are copied.
            var characteristicDb = (from result in context.Characteristics.Include("Header")
                                  where result.IdCharacteristic == characteristic.IdCharacteristic
                                  select result).FirstOrDefault();

            characteristicDb.UpdateAttributesCA(characteristic);
            
            characteristicDb.ModifiedById = userId;
            characteristicDb.ModifiedBy = userName;
            context.SaveChanges();

            return characteristicDb.IdCharacteristic;
        }

        public static long SaveCutOff(CutOff cutOff, long userId)
        {
            using (var context = Dal.CreateContext())
            {
                return SaveCutOff(context, cutOff, userId);
            }
        }

        /// <summary>
        /// Follows the same load, copy, stamp and save pattern as the header. The row is matched on
        /// IdCutOff, and the cut-off must already exist.
        /// </summary>
        public static long SaveCutOff(CaEntities context, CutOff cutOff, long userId)
        {
            context.CheckContext();

            var user = UserDirectory.GetUser(Convert.ToInt32(userId));
            var userName = user.Name;

            var cutOffDb = (from result in context.CutOffs.Include("Header")
                                    where result.IdCutOff == cutOff.IdCutOff
                                    select result).FirstOrDefault();

            cutOffDb.UpdateAttributesCA(cutOff);
            
            cutOffDb.ModifiedById = userId;
            cutOffDb.ModifiedBy = userName;
            context.SaveChanges();

            return cutOffDb.IdCutOff;
        }

        public static long SaveRedFlag(RedFlag redFlag, long userId)
        {
            using (var context = Dal.CreateContext())
            {
                return SaveRedFlag(context, redFlag, userId);
            }
        }

        /// <summary>
        /// The row is matched on IdRedFlags, and that id is also the return value.
        /// </summary>
        public static long SaveRedFlag(CaEntities context, RedFlag redFlag, long userId)
        {
            context.CheckContext();

            var user = UserDirectory.GetUser(Convert.ToInt32(userId));
            var userName = user.Name;

            var redFlagDb = (from result in context.RedFlags.Include("Header")
                           where result.IdRedFlags == redFlag.IdRedFlags
                           select result).FirstOrDefault();

            redFlagDb.UpdateAttributesCA(redFlag);
            
            redFlagDb.ModifiedById = userId;
            redFlagDb.ModifiedBy = userName;
            context.SaveChanges();

            return redFlagDb.IdRedFlags;
        }

        public static long SaveSummary(Summary summary, long userId)
        {
            using (var context = Dal.CreateContext())
            {
                return SaveSummary(context, summary, userId);
            }
        }

        /// <summary>
        /// Summaries are saved the same way. Only the fields that UpdateAttributesCA copies change,
        /// apart from the modifier stamp.
        /// </summary>
        public static long SaveSummary(CaEntities context, Summary summary, long userId)
        {
            context.CheckContext();

            var user = UserDirectory.GetUser(Convert.ToInt32(userId));
            var userName = user.Name;

            var summaryDb = (from result in context.Summaries.Include("Header")
                             where result.IdSummary == summary.IdSummary
                             select result).FirstOrDefault();

            summaryDb.UpdateAttributesCA(summary);

            summaryDb.ModifiedById = userId;
            summaryDb.ModifiedBy = userName;
            context.SaveChanges();

            return summaryDb.IdSummary;
        }


        public static long SaveShortTermCashFlow(ShortTermCashFlow shortTermCashFlow, long userId)
        {
            using (var context = Dal.CreateContext())
            {
                return SaveShortTermCashFlow(context, shortTermCashFlow, userId);
            }
        }

        /// <summary>
        /// The short-term cash flow is matched on its own id, not on the header or document id.
        /// </summary>
        public static long SaveShortTermCashFlow(CaEntities context, ShortTermCashFlow shortTermCashFlow, long userId)
        {
            context.CheckContext();

            var user = UserDirectory.GetUser(Convert.ToInt32(userId));
            var userName = user.Name;

            var shortTermCashFlowDb = (from result in context.ShortTermCashFlows.Include("Header")
                             where result.IdShortTermCashFlow == shortTermCashFlow.IdShortTermCashFlow
                             select result).FirstOrDefault();

            shortTermCashFlowDb.UpdateAttributesCA(shortTermCashFlow);

            shortTermCashFlowDb.ModifiedById = userId;
            shortTermCashFlowDb.ModifiedBy = userName;
            context.SaveChanges();

            return shortTermCashFlowDb.IdShortTermCashFlow;
        }


        public static long CreateLongTermCashFlow(byte[] Bytes, string FileName, long folderId, long userId)
        {
            using (var context = Dal.CreateContext())
            {
                return CreateLongTermCashFlow(context, Bytes, FileName, folderId, userId);                
            }
        }
        /// <summary>
        /// Stores the uploaded bytes in the file store first and then reads back the stored file's
        /// header. If that read fails, the method returns 0, and the file has already been stored.
        /// The file name and size written to the record come from the file store's header, not from
        /// the FileName argument.
        /// </summary>
        public static long CreateLongTermCashFlow(CaEntities context, byte[] Bytes, string FileName, long folderId, long userId)
        {
            context.CheckContext();

            var user = UserDirectory.GetUser(Convert.ToInt32(userId));
            var userName = user.Name;

            var header = AnalysisBll.GetAnalysisHeaderByDocumentId(context, folderId);

            int fileId = FileStore.SaveFile(Bytes, FileName, "application");

            string filename;
            int fileSize;
            string mime;
            string attributes;
            if (FileStore.GetFileHeader(fileId, out filename, out fileSize, out mime, out attributes) == false)
            {
                return 0;
            }

            LongTermCashFlow longTermCashFlow = new LongTermCashFlow();
            // The new record is not added to a set directly; it reaches the context through its
            // link to the header. Its key is returned after SaveChanges.
            longTermCashFlow.Header = header;

            longTermCashFlow.FileId = fileId;

            longTermCashFlow.Filename = filename;
            longTermCashFlow.FileSize = fileSize;

            longTermCashFlow.CreatedById = userId;
            longTermCashFlow.CreatedBy = userName;

            context.SaveChanges();

            return longTermCashFlow.IdLongTermCashFlow;

        }


        public static long SaveLongTermCashFlow(LongTermCashFlow longTermCashFlow, long userId)
        {
            using (var context = Dal.CreateContext())
            {
                return SaveLongTermCashFlow(context, longTermCashFlow, userId);
            }
        }


        /// <summary>
        /// Updates a stored long-term cash flow record. The returned id is the one on the passed
        /// object, which matches the stored row through the query filter.
        /// </summary>
        public static long SaveLongTermCashFlow(CaEntities context, LongTermCashFlow longTermCashFlow, long userId)
        {
            context.CheckContext();

            var user = UserDirectory.GetUser(Convert.ToInt32(userId));
            var userName = user.Name;

            var longTermCashFlowDb = (from result in context.LongTermCashFlows.Include("Header")
                                      where result.IdLongTermCashFlow == longTermCashFlow.IdLongTermCashFlow
                                      select result).FirstOrDefault();

            longTermCashFlowDb.UpdateAttributesCA(longTermCashFlow);
            
            longTermCashFlowDb.ModifiedById = userId;
            longTermCashFlowDb.ModifiedBy = userName;
            context.SaveChanges();

            return longTermCashFlow.IdLongTermCashFlow;
        }

        public static long RemoveLongTermCashFlow(LongTermCashFlow longTermCashFlow, long userId)
        {
            using (var context = Dal.CreateContext())
            {
                return RemoveLongTermCashFlow(context, longTermCashFlow, userId);
            }
        }


        /// <summary>
        /// Deletes the stored file before the row is removed. The row disappears only when
        /// SaveChanges runs afterwards. The modifier stamp is set on a row that is then deleted.
        /// FileId is converted with Convert.ToInt32.
        /// </summary>
        public static long RemoveLongTermCashFlow(CaEntities context, LongTermCashFlow longTermCashFlow, long userId)
        {
            context.CheckContext();

            var user = UserDirectory.GetUser(Convert.ToInt32(userId));
            var userName = user.Name;

            var longTermCashFlowDb = (from result in context.LongTermCashFlows.Include("Header")
                                      where result.IdLongTermCashFlow == longTermCashFlow.IdLongTermCashFlow
                                      select result).FirstOrDefault();

            longTermCashFlowDb.ModifiedById = userId;
            longTermCashFlowDb.ModifiedBy = userName;
            FileStore.DeleteFile(Convert.ToInt32(longTermCashFlowDb.FileId));            
            context.Delete(longTermCashFlowDb);

            context.SaveChanges();

            return longTermCashFlow.IdLongTermCashFlow;
        }

        public static long RemoveLongTermCashFlow(long longTermCashFlowId, long userId)
        {
            using (var context = Dal.CreateContext())
            {
                return RemoveLongTermCashFlow(context, longTermCashFlowId, userId);
            }
        }


        /// <summary>
        /// Works like the object-based overload but matches on a bare id and returns that same id.
        /// </summary>
        public static long RemoveLongTermCashFlow(CaEntities context, long longTermCashFlowId, long userId)
        {
            context.CheckContext();

            var user = UserDirectory.GetUser(Convert.ToInt32(userId));
            var userName = user.Name;

            var longTermCashFlowDb = (from result in context.LongTermCashFlows.Include("Header")
                                      where result.IdLongTermCashFlow == longTermCashFlowId
                                      select result).FirstOrDefault();

            longTermCashFlowDb.ModifiedById = userId;
            longTermCashFlowDb.ModifiedBy = userName;            
            FileStore.DeleteFile(Convert.ToInt32(longTermCashFlowDb.FileId));
            context.Delete(longTermCashFlowDb);

            context.SaveChanges();

            return longTermCashFlowId;
        }

        #endregion


        #region Version management
        /// <summary>
        /// Creates a new version with the same analysis type as the old document. The header is
        /// read through the overload without a context, separately from the context opened here. An
        /// exception is thrown when the old document has no header.
        /// </summary>
        public static void NewVersion(long folderId, long newDocumentId, long oldDocumentId, long userId, string userName)
        {
            using (var context = Dal.CreateContext())
            {
                var header = AnalysisBll.GetAnalysisHeaderByDocumentId(oldDocumentId);
                if (header == null)
                {
                    throw new Exception("Header for document not found");
                }

                // The stored number is turned into a type name here and back into a number inside
                // the core NewVersion. A number outside 1 to 3 ends up as type 1.
                NewVersion(context, folderId, newDocumentId, GetAnalysisType((int)header.AnalysisType), userId, userName);
            }
        }

        public static void NewVersion(long folderId, long documentId, string type, long userId, string userName)
        {
            using (var context = Dal.CreateContext())
            {
                NewVersion(context, folderId, documentId, type, userId, userName);
            }
        }

        /// <summary>
        /// Maps the stored analysis type number to the process name used by the folder: 1 is
        /// "SIMPLE", 2 is "STANDART" and 3 is "EXTENDED". Any other number gives null.
        /// </summary>
        private static string GetAnalysisType(int type)
        {
            switch (type)
            {
                case 1:
                    return "SIMPLE";

                case 2:
                    return "STANDART";

                case 3:
                    return "EXTENDED";

                default:
                    return null;
            }

        }

        /// <summary>
        /// Creates a new version only when the folder already has an analysis; otherwise it returns
        /// without doing anything.
        /// </summary>
        public static void NewVersion(CaEntities context, long folderId, long documentId, string type, long userId, string userName)
        {           
            
            // Clone Extension, characteristic, cutoff, redflag, summary with QN
            
            if (!AnalysisBll.ExistsAnalysis(context, folderId))
            {
                return;
            }

            // The document of the header that is active at entry is read before context.NewVersion
            // runs. It is the source for the questionnaire copy below.
            var oldVersionDocumentId = (from x in context.Headers
                             where x.FolderId == folderId && x.IsActive == true
                             select x.DocumentId).FirstOrDefault();

            var needsQN = false;
            int analysisType;
            // Any type other than "STANDART" or "EXTENDED", including null and "SIMPLE", becomes
            // type 1 and copies no questionnaires. For example, "EXTENDED" gives 3 and needsQN
            // true.
            switch (type)
            {
                case "STANDART":
                    analysisType = 2;
                    needsQN = true;
                    break;

                case "EXTENDED":
                    analysisType = 3;
                    needsQN = true;
                    break;

                default:
                    analysisType = 1;
                    break;
            }


            decimal? outKeyValue = null;



            context.NewVersion(folderId, documentId, analysisType, userId, userName, ref outKeyValue);

            if (needsQN)
            {
                // Copy questionaires in standart and extended analysis
                foreach (var qnType in Validation.QN_TYPES)
                {
                    // When no active header was found, GetValueOrDefault passes 0 as the source
                    // document. Each questionnaire type in Validation.QN_TYPES is copied from the
                    // old document to the new one.
                    QuestionnaireBll.NewVersion(qnType, oldVersionDocumentId.GetValueOrDefault(), documentId, userId, userName);                    
                }
            }
        }
        #endregion



    }
}
