/*
 * Defines a two-member enum whose declaration order sets its numeric values.
 */
namespace AccountingTree3
{
    public enum BilanzSumMode
    {
        /// <summary>
        /// Value 0, so an unset field of this enum defaults here.
        /// </summary>
        VortragUndAbschluss,
        NurVortrag,
    }
}
