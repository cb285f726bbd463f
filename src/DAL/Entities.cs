/*
 * Maps the credit analysis tables. A header stands for one version of an analysis in a folder, and
 * sections hang off it by IdHeader: a characteristic, a cut-off, red flags, a summary, and
 * short-term and long-term cash flows. Every row derives from CaEntity, which holds the audit
 * columns and a reflective copy that CaEntities.NewVersion uses to clone a header and its sections
 * for a new document. Each section's Header setter links both ways, so adding only the header also
 * saves its new sections. IsorContext names tables and columns after the classes and properties in
 * lower case.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace NORSATIX.Isor.CreditAnalysis.DAL
{
    /// <summary>The audit columns that every analysis row has, and the copy that the Save methods use.</summary>
    public abstract class CaEntity
    {
        public string CreatedBy { get; set; }
        public long CreatedById { get; set; }
        public string ModifiedBy { get; set; }
        /// <summary>
        /// Nullable, and the copy made for a new version clears it.
        /// </summary>
        public long? ModifiedById { get; set; }

        /// <summary>
        /// Copies the stored values of source onto this row: every column but the ids (the row's key
        /// and its IdHeader), so a row keeps its identity and its header.
        /// </summary>
        public void UpdateAttributesCA(CaEntity source)
        {
            // GetType() visits the derived row's properties too. For example, copying a
            // Characteristic carries LimitGcc, Indebtedness, Dummy and the audit columns, but
            // skips IdCharacteristic and IdHeader, as well as the Header reference and the
            // collections.
            foreach (var property in GetType().GetProperties())
            {
                // The test is only on the name prefix. Header's FolderId, DocumentId and IsActive
                // are therefore copied, and NewVersion then overwrites DocumentId. ModifiedById is
                // copied too, then cleared by Copy.
                if (property.CanWrite && !property.Name.StartsWith("Id")
                    && (property.PropertyType.IsValueType || property.PropertyType == typeof(string)))
                {
                    // The property is taken from this row's type and read from source, so source
                    // must be of the same type or a derived one; Copy<T> always passes a matching
                    // T.
                    property.SetValue(this, property.GetValue(source));
                }
            }
        }
    }

    /// <summary>
    /// NewVersion reads a folder's header as the first one with IsActive true.
    /// </summary>
    public class Header : CaEntity
    {
        [Key]
        public long IdHeader { get; set; }
        public long FolderId { get; set; }
        public long? DocumentId { get; set; }
        public decimal AnalysisType { get; set; }
        /// <summary>
        /// Starts true, so a new header is active unless set otherwise. NewVersion sets the old
        /// header to false and leaves the copy with the true value it carried over.
        /// </summary>
        public bool? IsActive { get; set; } = true;
        public string FinalResultCode { get; set; }
        public string Recommendations { get; set; }
        public string ManagementNote { get; set; }

        /// <summary>
        /// The collections start empty so that the sections' Header setters can add to them without
        /// a null check. Because they are HashSets, adding the same section twice keeps it once.
        /// </summary>
        public ICollection<Characteristic> Characteristics { get; set; } = new HashSet<Characteristic>();
        public ICollection<CutOff> CutOffs { get; set; } = new HashSet<CutOff>();
        public ICollection<RedFlag> RedFlags { get; set; } = new HashSet<RedFlag>();
        public ICollection<Summary> Summaries { get; set; } = new HashSet<Summary>();
        public ICollection<ShortTermCashFlow> ShortTermCashFlows { get; set; } = new HashSet<ShortTermCashFlow>();
        public ICollection<LongTermCashFlow> LongTermCashFlows { get; set; } = new HashSet<LongTermCashFlow>();

        // A header has at most one of each of these sections.
        [NotMapped]
        public Characteristic Characteristic { get { return Characteristics.FirstOrDefault(); } }
        /// <summary>
        /// These read only what the collection holds at the time, so they give null when the
        /// section was neither loaded nor attached.
        /// </summary>
        [NotMapped]
        public CutOff CutOff { get { return CutOffs.FirstOrDefault(); } }
        [NotMapped]
        public RedFlag RedFlag { get { return RedFlags.FirstOrDefault(); } }
        [NotMapped]
        public Summary Summary { get { return Summaries.FirstOrDefault(); } }
    }

    // Each section's Header setter also puts the section into the header's collection, so that a new
    // section reached only from its header is saved with it.

    public class Characteristic : CaEntity
    {
        /// <summary>
        /// Backing field that lets the Header setter also register the section in its header's
        /// collection.
        /// </summary>
        private Header header;

        [Key]
        public long IdCharacteristic { get; set; }
        /// <summary>
        /// The copy skips IdHeader, so a copied section reaches its new header through the Header
        /// setter instead.
        /// </summary>
        public long IdHeader { get; set; }
        /// <summary>
        /// A null value only clears the field. Setting a new header does not take the section out
        /// of the previous header's collection.
        /// </summary>
        [ForeignKey("IdHeader")]
        public Header Header { get { return header; } set { header = value; value?.Characteristics.Add(this); } }
        public string Dummy { get; set; }

        public decimal? LimitGcc { get; set; }
        public decimal? LimitClient { get; set; }
        /// <summary>
        /// Pregrading and RatingModel are what the example passes in AnalysisSimpleInfo and prints
        /// back from here.
        /// </summary>
        public string Pregrading { get; set; }
        public string Rating { get; set; }
        public string PregradingSe { get; set; }
        public string RatingSe { get; set; }
        public string RatingModel { get; set; }
        public decimal? BusinessHistory { get; set; }
        public decimal? PlsOver30Y { get; set; }
        public decimal? PlsOver30Actual { get; set; }
        public decimal? Indebtedness { get; set; }
        public decimal? LiquidityY { get; set; }
        public decimal? LiquidityY1 { get; set; }
        public decimal? LoanMaturity { get; set; }
        public decimal? CollateralWcv { get; set; }
        public string FinancialReportDate { get; set; }
        public string FinancialReportDateY { get; set; }
        public string FinancialReportDateY1 { get; set; }
    }

    public class CutOff : CaEntity
    {
        private Header header;

        [Key]
        public long IdCutOff { get; set; }
        public long IdHeader { get; set; }
        [ForeignKey("IdHeader")]
        public Header Header { get { return header; } set { header = value; value?.CutOffs.Add(this); } }
        public string Dummy { get; set; }

        public string GccConsolidationCt { get; set; }
        public string GccMemberCt { get; set; }
        public string CruNegativeCt { get; set; }
        public string CruNegativeNoteCt { get; set; }
        public string TradeFinanceCt { get; set; }
        public string ClientStartUpCt { get; set; }
        public string FinancingRequestCt { get; set; }
        /// <summary>
        /// The nullable flags leave three states: yes, no and not set. Each flag has its own note
        /// column next to it.
        /// </summary>
        public bool? RegionalFc { get; set; }
        public string RegionalFcNote { get; set; }
        public bool? Equipment { get; set; }
        public string EquipmentNote { get; set; }
        public bool? ActivityFacility { get; set; }
        public string ActivityFacilityNote { get; set; }
    }

    /// <summary>
    /// The key IdRedFlags starts with "Id", so the copy skips it like every other key. The checks
    /// come in pairs of a value and a note.
    /// </summary>
    public class RedFlag : CaEntity
    {
        private Header header;

        [Key]
        public long IdRedFlags { get; set; }
        public long IdHeader { get; set; }
        [ForeignKey("IdHeader")]
        public Header Header { get { return header; } set { header = value; value?.RedFlags.Add(this); } }
        public string Dummy { get; set; }

        public string ChangeHqCt { get; set; }
        public string ChangeHqNoteCt { get; set; }
        public string ChangePersonCt { get; set; }
        public string ChangePersonNoteCt { get; set; }
        public string ChangeManagementCt { get; set; }
        public string ChangeManagementNoteCt { get; set; }
        public string MoreGccMembersCt { get; set; }
        public string MoreGccMembersNoteCt { get; set; }
        public string RepaymentLoansCt { get; set; }
        public string RepaymentLoansNoteCt { get; set; }
        public string CreditSalesCt { get; set; }
        public string CreditSalesNoteCt { get; set; }
    }

    /// <summary>
    /// Holds only Dummy beside the audit columns, so a copied summary carries those and nothing
    /// more.
    /// </summary>
    public class Summary : CaEntity
    {
        private Header header;

        [Key]
        public long IdSummary { get; set; }
        public long IdHeader { get; set; }
        [ForeignKey("IdHeader")]
        public Header Header { get { return header; } set { header = value; value?.Summaries.Add(this); } }
        public string Dummy { get; set; }
    }

    /// <summary>
    /// Has no Dummy column. NewVersion copies it with the other sections.
    /// </summary>
    public class ShortTermCashFlow : CaEntity
    {
        private Header header;

        [Key]
        public long IdShortTermCashFlow { get; set; }
        public long IdHeader { get; set; }
        [ForeignKey("IdHeader")]
        public Header Header { get { return header; } set { header = value; value?.ShortTermCashFlows.Add(this); } }

        public string CurrencyCode { get; set; }
        public string UnitCode { get; set; }
        public string Notes { get; set; }
    }

    /// <summary>
    /// NewVersion does not include or copy these rows, so a new version starts with no long-term
    /// cash flows.
    /// </summary>
    public class LongTermCashFlow : CaEntity
    {
        private Header header;

        [Key]
        public long IdLongTermCashFlow { get; set; }
        public long IdHeader { get; set; }
        [ForeignKey("IdHeader")]
        public Header Header { get { return header; } set { header = value; value?.LongTermCashFlows.Add(this); } }

        public long? FileId { get; set; }
        public string Filename { get; set; }
        public long? FileSize { get; set; }
        /// <summary>
        /// This flag is separate from the header's IsActive and also starts true.
        /// </summary>
        public bool? IsActive { get; set; } = true;
    }
}
