/*
 * Validation rule for WPF bindings that accepts a value only when it is a non-empty string that
 * parses as an Int32 within Min to Max inclusive. Min and Max are plain fields that stay 0 until
 * set, and the culture argument is not used.
 */
using System;

using System.Windows.Controls;

namespace BLBrightSet
{
    /// <summary>
    /// int型の入力範囲の検査を行うクラスです
    /// </summary>
    class NumRangeRule : ValidationRule
    {
        /// <summary>
        /// 入力値の最小
        /// </summary>
        private int min;
        /// <summary>
        /// 入力値の最大
        /// </summary>
        private int max;
        /// <summary>
        /// 入力値の最小を取得するゲッターです
        /// </summary>
        internal int Min
        {
            get
            {
                return min;
            }
            set
            {
                min = value;
            }
        }
        /// <summary>
        /// 入力値の最大を取得するゲッターです
        /// </summary>
        internal int Max
        {
            get
            {
                return max;
            }
            set
            {
                max = value;
            }
        }

        /// <summary>
        /// 範囲検査を行います。
        /// </summary>
        /// <param name="value">入力値</param>
        /// <param name="cultureInfo">用途不明… ここでは使用していない</param>
        /// <returns>範囲内ならOK扱い、それ以外ならNG扱いの検査結果を返す</returns>
        /// <see cref="System.Windows.Controls.ValidationRule"/>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            int val = 0;
            // The cast expects the bound value to arrive as a string; a null value casts to null
            // and then fails the empty check.
            string str = (string)value;
            bool isNum = false;

            //数値が入力されているならisNumにtrueを代入する。そうでない場合はfalse。
            if (!String.IsNullOrEmpty(str) &&  Int32.TryParse(str, out val))
            {
                isNum = true;
            }
            if (isNum == false)
            {
                // Empty, null and non-numeric input fail here with null error content.
                return new ValidationResult(false, null);
            }

            // Both bounds are inclusive, so with Min 0 and Max 100, a value of 100 passes while
            // 101 or -1 fails.
            if ((val < Min) || (val > Max)) 
            {
                return new ValidationResult(false, null);
            }

            return new ValidationResult(true, null);        
        }
    }
}
