/*
 * Read-only queries for a credit analysis. Each lookup fetches a header, or one of its child
 * records, by header id or document id through Entity Framework. The child records are
 * characteristic, cut-off, red flag, summary, and short- or long-term cash flow. Nearly every
 * lookup comes in two overloads. One opens its own context with Dal.CreateContext and disposes it
 * on return; the other runs on a context the caller supplies, so several reads can share one
 * context. Child records are matched through their eagerly loaded Header navigation. One method
 * reads a stored cash-flow file through FileStore, and one runs raw SQL against the document
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using Microsoft.EntityFrameworkCore;

using NORSATIX.Isor.CreditAnalysis.DAL;
using NORSATIX.Isor.Common.Services;

namespace NORSATIX.Isor.CreditAnalysis.Bll
{
	/// <summary>
	/// All members are static and the class holds no fields. Entities returned by the
	/// context-creating overloads come from a context that is already disposed when the method
	/// returns.
	/// </summary>
	public class AnalysisBll
	{
        #region Header

        /// <summary>
        /// Opens a short-lived context only for this check; use the overload below when a context
        /// is already open.
        /// </summary>
        public static bool ExistsAnalysis(long folderId)
        {
            using (CaEntities context = Dal.CreateContext())
            {
                return ExistsAnalysis(context, folderId);
            }
        }

        public static bool ExistsAnalysis(CaEntities context, long folderId)
        {
            // True when at least one header has this folder id, and false when none does. Headers
            // are not filtered by IsActive here.
            return context.Headers.Where(x => x.FolderId == folderId).Count() > 0;
        }

        public static Header GetAnalysisHeaderById(long headerId)
        {
            using (CaEntities context = Dal.CreateContext())
            {
                return GetAnalysisHeaderById(context, headerId);
            }
        }

        /// <summary>
        /// Returns null when no header has this id.
        /// </summary>
        public static Header GetAnalysisHeaderById(CaEntities context, long headerId)
		{
			context.CheckContext();
			return context.Headers.Where(result => result.IdHeader == headerId).FirstOrDefault();
		}

        public static Header GetAnalysisHeaderByDocumentId(long documentId)
        {
            using (CaEntities context = Dal.CreateContext())
            {
                return GetAnalysisHeaderByDocumentId(context, documentId);
            }
        }

        /// <summary>
        /// Does not filter on IsActive, unlike GetFullAnalysisHeaderByDocumentId, so an inactive
        /// header for the document can be returned. When several headers match, FirstOrDefault
        /// takes whichever the database returns first, since no order is given.
        /// </summary>
        public static Header GetAnalysisHeaderByDocumentId(CaEntities context, long documentId)
        {
            context.CheckContext();
            return context.Headers.Where(result => result.DocumentId == documentId).FirstOrDefault();
        }
        
        /// <summary>
        /// Loads the header together with its Characteristics, RedFlags, CutOffs and Summaries
        /// collections in one query. Only active headers are considered, and null is returned when
        /// the document has no active header.
        /// </summary>
        public static Header GetFullAnalysisHeaderByDocumentId(CaEntities context, long documentId)
        {
            context.CheckContext();
            return context.Headers
                .Include("Characteristics")
                .Include("RedFlags")
                .Include("CutOffs")
                .Include("Summaries")
                .Where(result => result.DocumentId == documentId && result.IsActive == true)
                .FirstOrDefault();
        }

        #endregion

        #region Characteristic

        public static Characteristic GetCharacteristicByHeaderId(long headerId)
		{
            using (CaEntities context = Dal.CreateContext())
            {
                return GetCharacteristicByHeaderId(context, headerId);
            }
		}

        /// <summary>
        /// Child lookups all share this shape: Include("Header") loads the parent with the record,
        /// and the filter compares against the header's key. The result is the first child of that
        /// header, or null when it has none.
        /// </summary>
        public static Characteristic GetCharacteristicByHeaderId(CaEntities context, long headerId)
        {
            context.CheckContext();
            return context.Characteristics.Include("Header").Where(result => result.Header.IdHeader == headerId).FirstOrDefault();
        }

        public static Characteristic GetCharacteristicByDocumentId(long documentId)
        {
            using (CaEntities context = Dal.CreateContext())
            {
                return GetCharacteristicByDocumentId(context, documentId);
            }
        }

        /// <summary>
        /// Matches through Header.DocumentId, so a document with several headers may yield a child
        /// belonging to any of them.
        /// </summary>
        public static Characteristic GetCharacteristicByDocumentId(CaEntities context, long documentId)
        {
            context.CheckContext();
            return context.Characteristics.Include("Header").Where(result => result.Header.DocumentId == documentId).FirstOrDefault();
        }

        #endregion

        #region CutOff

		public static CutOff GetCutOffByHeaderId(long headerId)
		{
            using (CaEntities context = Dal.CreateContext())
            {
                return GetCutOffByHeaderId(context, headerId);
            }
		}

		/// <summary>
		/// Same pattern as the characteristic lookup; returns null when the header has no cut-off.
		/// </summary>
		public static CutOff GetCutOffByHeaderId(CaEntities context, long headerId)
		{
			context.CheckContext();
			return context.CutOffs.Include("Header").Where(result => result.Header.IdHeader == headerId).FirstOrDefault();
		}

		public static CutOff GetCutOffByDocumentId(long documentId)
		{
            using (CaEntities context = Dal.CreateContext())
            {
                return GetCutOffByDocumentId(context, documentId);
            }
		}

		/// <summary>
		/// Like the other document-id lookups, no IsActive filter is applied to the child or its
		/// header.
		/// </summary>
		public static CutOff GetCutOffByDocumentId(CaEntities context, long documentId)
		{
			context.CheckContext();
			return context.CutOffs.Include("Header").Where(result => result.Header.DocumentId == documentId).FirstOrDefault();
		}

        #endregion

        #region RedFlag

        public static RedFlag GetRedFlagByHeaderId(long headerId)
        {
            using (CaEntities context = Dal.CreateContext())
            {
                return GetRedFlagByHeaderId(context, headerId);
            }
        }

        /// <summary>
        /// Returns a single red flag record; further red flags of the same header are not returned
        /// by this lookup.
        /// </summary>
        public static RedFlag GetRedFlagByHeaderId(CaEntities context, long headerId)
        {
            context.CheckContext();
            return context.RedFlags.Include("Header").Where(result => result.Header.IdHeader == headerId).FirstOrDefault();
        }

        public static RedFlag GetRedFlagByDocumentId(long documentId)
        {
            using (CaEntities context = Dal.CreateContext())
            {
                return GetRedFlagByDocumentId(context, documentId);
            }
        }

        public static RedFlag GetRedFlagByDocumentId(CaEntities context, long documentId)
        {
            context.CheckContext();
            return context.RedFlags.Include("Header").Where(result => result.Header.DocumentId == documentId).FirstOrDefault();
        }
        
        #endregion

        #region Summary

        public static Summary GetSummaryByHeaderId(long headerId)
		{
            using (CaEntities context = Dal.CreateContext())
            {
                return GetSummaryByHeaderId(context, headerId);
            }
		}

        /// <summary>
        /// Returns null when the header has no summary row.
        /// </summary>
        public static Summary GetSummaryByHeaderId(CaEntities context, long headerId)
        {
            context.CheckContext();
            return context.Summaries.Include("Header").Where(result => result.Header.IdHeader == headerId).FirstOrDefault();
        }

        public static Summary GetSummaryByDocumentId(long documentId)
        {
            using (CaEntities context = Dal.CreateContext())
            {
                return GetSummaryByDocumentId(context, documentId);
            }
        }

        public static Summary GetSummaryByDocumentId(CaEntities context, long documentId)
        {
            context.CheckContext();
            return context.Summaries.Include("Header").Where(result => result.Header.DocumentId == documentId).FirstOrDefault();
        }
        #endregion

        #region ShortTermCashFlow

        public static ShortTermCashFlow GetShortTermCashFlowByHeaderId(long headerId)
        {
            using (CaEntities context = Dal.CreateContext())
            {
                return GetShortTermCashFlowByHeaderId(context, headerId);
            }
        }
        /// <summary>
        /// Validation calls the document-id variant of this lookup to decide whether cash-flow
        /// notes are required.
        /// </summary>
        public static ShortTermCashFlow GetShortTermCashFlowByHeaderId(CaEntities context, long headerId)
        {
            context.CheckContext();
            return context.ShortTermCashFlows.Include("Header").Where(result => result.Header.IdHeader == headerId).FirstOrDefault();
        }

        public static ShortTermCashFlow GetShortTermCashFlowByDocumentId(long documentId)
        {
            using (CaEntities context = Dal.CreateContext())
            {
                return GetShortTermCashFlowByDocumentId(context, documentId);
            }
        }
        public static ShortTermCashFlow GetShortTermCashFlowByDocumentId(CaEntities context, long documentId)
		{
			context.CheckContext();
			return context.ShortTermCashFlows.Include("Header").Where(result => result.Header.DocumentId == documentId).FirstOrDefault();
		}
        
        #endregion

        #region LongTermCashFlow

        public static List<LongTermCashFlow> GetLongTermCashFlowByHeaderId(long headerId)
		{
			using (CaEntities context = Dal.CreateContext())
			{
				return GetLongTermCashFlowByHeaderId(context, headerId);
			}
		}
        
        /// <summary>
        /// Returns every active long-term cash flow of the header as a list, which is empty rather
        /// than null when none match. Inactive rows are dropped.
        /// </summary>
        public static List<LongTermCashFlow> GetLongTermCashFlowByHeaderId(CaEntities context, long headerId)
		{
			context.CheckContext();
			return context.LongTermCashFlows.Include("Header").Where(result => result.Header.IdHeader == headerId && result.IsActive == true).ToList();
		}

		public static LongTermCashFlow GetLongTermCashFlowById(long longTermCashFlowId)
		{
			using (CaEntities context = Dal.CreateContext())
			{
				return GetLongTermCashFlowById(context, longTermCashFlowId);
			}
		}

		/// <summary>
		/// Returns null both when the id is unknown and when the row is inactive.
		/// </summary>
		public static LongTermCashFlow GetLongTermCashFlowById(CaEntities context, long longTermCashFlowId)
		{
			context.CheckContext();
			return context.LongTermCashFlows.Include("Header").Where(result => result.IdLongTermCashFlow == longTermCashFlowId && result.IsActive == true).FirstOrDefault();
		}
				
		public static List<LongTermCashFlow> GetLongTermCashFlowByDocumentId(long documentId)
		{
			using (CaEntities context = Dal.CreateContext())
			{
				return GetLongTermCashFlowByDocumentId(context, documentId);
			}
		}
        
        /// <summary>
        /// Same filter as the header-id variant, but matched through the header's document id, so
        /// rows from any header of the document are collected.
        /// </summary>
        public static List<LongTermCashFlow> GetLongTermCashFlowByDocumentId(CaEntities context, long documentId)
		{
			context.CheckContext();
			return context.LongTermCashFlows.Include("Header")
                .Where(result => result.Header.DocumentId == documentId && result.IsActive == true).ToList();
		}

        public static byte[] GetLongTermCashFlowFile(long idLongTermCashFlow)
        {
            using (CaEntities context = Dal.CreateContext())
            {
                return GetLongTermCashFlowFile(context, idLongTermCashFlow);
            }
        }

        /// <summary>
        /// Reads the row without the IsActive filter, so files of inactive cash flows are still
        /// returned. The stored FileId is narrowed with Convert.ToInt32, which throws for a value
        /// outside the Int32 range. FileStore.GetFile reports success through its return value.
        /// Only the image bytes are kept, and null is returned on failure.
        /// </summary>
        public static byte[] GetLongTermCashFlowFile(CaEntities context, long idLongTermCashFlow)
        {
            LongTermCashFlow longTermCashFlow;
            string name, contentType, ext;
            int fileLength;
            byte[] image;
            context.CheckContext();
            longTermCashFlow = context.LongTermCashFlows.Where(result => result.IdLongTermCashFlow == idLongTermCashFlow).FirstOrDefault();
            if (FileStore.GetFile(Convert.ToInt32(longTermCashFlow.FileId), out name, out fileLength, out contentType, out image, out ext))
            {
                return image;
            }

            return null;
        }
		#endregion

		public static long GetActiveCTIdDocument(cz.belletix.db.DBLib db, long idFolder)
		{
		    try
		    {
		        string sql = @"SELECT DF.IDDOCUMENT 
													FROM RM_DOCINFOLDER DF 
													JOIN RM_DOCUMENT D ON (DF.IDDOCUMENT = D.IDDOCUMENT) 
													JOIN RM_DOCUMENTTYPE DT ON (D.IDDOCUMENTTYPE = DT.IDDOCUMENTTYPE) 
													JOIN RM_DOCUMENTSTATETYPE DS ON (D.IDDOCUMENTSTATETYPE = DS.IDDOCUMENTSTATETYPE) 
												 WHERE DF.IDFOLDER = @ID AND DT.CODE = 'CREDITTOOL' AND DS.CODE <> 'CANCELED'";

                cz.belletix.db.ParameterCollection pars = new cz.belletix.db.ParameterCollection(db);
                pars.AddLong("ID", idFolder);
                return db.GetLongResult(sql, pars);
            }
		    catch (Exception)
		    {
		        return Int64.MinValue;
		    }
		}
	}
}
