/*
 * Holds an identifier, an expression string and a decimal result, and formats that result for
 * display with VB Strings.Format using a per-instance format string.
 */
using System;
using Microsoft.VisualBasic;



namespace AccountingTree3
{

    [Serializable()]
    public class Calculation
    {
       
        public string Identifier;
        public string VBExpression;

        private decimal _Value;
        public decimal Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }

        private string _CalculationFormat;
        public string CalculationFormat
        {
            get
            {
                return _CalculationFormat;
            }
            set
            {
                _CalculationFormat = value;
            }
        }

        public string DisplayValue
        {
            get
            {
                // With the default format, a Value of 1234.5 shows as "1,234.50".
                return Strings.Format(this.Value, this.CalculationFormat);
            }
        }

        public Calculation(string psIdentifier, string psVBExpression)
        {
            this.Value = 0;
            this.CalculationFormat = "#,##0.00";
            this.Identifier = psIdentifier;
            this.VBExpression = psVBExpression;
        }

        /// <summary>
        /// With this constructor Identifier and VBExpression stay null.
        /// </summary>
        public Calculation()
        {
            this.Value = 0;
            this.CalculationFormat = "#,##0.00";
        }


    }



}
