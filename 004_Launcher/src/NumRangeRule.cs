using System;
using System.Windows.Controls;
using System.Globalization;

namespace Launcher
{
    /// <summary>
    /// WPF validation rule for a settings field: passes only a non-empty string that parses as an
    /// Int32 and lies within Min..Max inclusive.
    /// </summary>
    class NumRangeRule : ValidationRule
    {
        /// <summary>
        /// Both bounds default to zero, so until Min and Max are set only "0" passes.
        /// </summary>
        int max, min;
        internal int Min
        {
            get { return min; }
            set { min = value; }
        }
        internal int Max
        {
            get { return max; }
            set { max = value; }
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            int result = 0;
            // The cast assumes the bound value arrives as a string.
            string number = (string)value;
            bool isValid = false;
            // Initial check to make sure the TextBox input can be converted into an integer.
            if (!string.IsNullOrEmpty(number) && Int32.TryParse(number, out result))
            {
                isValid = true;
            }
            if (!isValid)
            {
                return new ValidationResult(false, null);
            }
            // Check that the int is within the specified range.
            if ((result < Min) || (result > Max))
            {
                return new ValidationResult(false, null);
            }
            return new ValidationResult(true, null);
        }
    }
}
