/*
 * Formats a size given in kilobytes as text in kB, MB, GB or TB, rounded to two decimals, with the
 * converter parameter appended as a suffix.
 */
namespace UsbDriveTransferAgent.UserInterface.Converters
{
    using System.Globalization;
    using System.Windows.Data;

    internal class DecimalToFileSizeConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed decimal and the parameter a string or null; other types
            // make these casts throw.
            decimal quantity = (decimal)value;
            var suffix = (string)parameter;

            decimal valueInAppropriateUnits = quantity;
            string unit = "kB";

            int oneKilobyte = 1024;
            int oneMegabyte = oneKilobyte * oneKilobyte;
            long oneGigabyte = oneKilobyte * oneMegabyte;

            // Comparisons are strict, so exactly 1024 stays "1024 kB" while 2048 becomes "2 MB".
            // Because the input is kilobytes, each power-of-1024 threshold is labelled one unit
            // higher than its name.
            if (quantity > oneGigabyte)
            {
                unit = "TB";
                valueInAppropriateUnits = quantity / oneGigabyte;
            }

            else if (quantity > oneMegabyte)
            {
                unit = "GB";
                valueInAppropriateUnits = quantity / oneMegabyte;
            }

            else if (quantity > oneKilobyte)
            {
                unit = "MB";
                valueInAppropriateUnits = quantity / oneKilobyte;
            }

            valueInAppropriateUnits = decimal.Round(valueInAppropriateUnits, 2);

            var result = $"{valueInAppropriateUnits} {unit}";
            if (!string.IsNullOrWhiteSpace(suffix))
            {
                result += suffix;
            }

            return result;
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
