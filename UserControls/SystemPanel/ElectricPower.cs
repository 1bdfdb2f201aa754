/*
 * Declares a two-member enumeration, Total and Active, for kinds of electric power.
 */
namespace UserControls.SystemPanel
{
    public enum ElectricPower
    {
        Total,
        Active
    }
}
