/*
 * Declares an empty class with only a parameterless public constructor.
 */
namespace NORSATIX.Isor.CreditAnalysis.Bll
{
    public class CTInfoBll
    {
        public CTInfoBll()
        {
        }
    }
}
