namespace NORSATIX.Isor.CreditAnalysis.Common
{
    /// <summary>
    /// What the caller knows of a SIMPLE analysis beside the credit tool: the rating model with its
    /// pregradings, the financial figures and the financial report dates (read by UpdateCharacteristicFromCT).
    /// </summary>
    public class AnalysisSimpleInfo
    {
        public string RatingModel { get; set; }
        public string Pregrading { get; set; }
        public string PregradingSE { get; set; }
        public decimal? PlsOver30Y { get; set; }
        public decimal? PlsOver30Actual { get; set; }
        public decimal? Indebtedness { get; set; }
        public decimal? LiquidityY { get; set; }
        public decimal? LiquidityY1 { get; set; }
        public string FinancialReportDate { get; set; }
        public string FinancialReportDateY { get; set; }
        public string FinancialReportDateY1 { get; set; }
    }
}
