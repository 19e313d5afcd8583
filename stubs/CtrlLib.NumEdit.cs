// Stand-in for the CtrlLib NumEdit control: a TextBox that takes whole numbers or decimals.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace CtrlLib
{
    public class NumEdit : TextBox
    {
        public enum NumEditType { Number, Decimal }

        public NumEditType InputType { get; set; }

        public decimal Value
        {
            get
            {
                decimal value;
                return decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value) ? value : 0;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            string separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            bool decimalPoint = InputType == NumEditType.Decimal && e.KeyChar.ToString() == separator && !Text.Contains(separator);
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && !decimalPoint)
                e.Handled = true;
            base.OnKeyPress(e);
        }
    }
}
