/*
 * Decides whether a certificate-expiry warning is shown from two bound integers: days left and the
 * warning threshold in days. Each conversion logs both inputs, then returns Visibility.Visible or
 * Hidden. Any other input shape yields UnsetValue, and the conversion works one way only.
 */
using Common.Logging;

namespace UsbDriveTransferAgent.UserInterface.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using Serilog;

    public class CertificateExpirationWarningConverter : IMultiValueConverter
    {
        private static readonly Lazy<ILogger> lazy = new Lazy<ILogger>(() => new LoggerFactory().GetLogger(App.LogFileName));
        public static ILogger Logger => lazy.Value;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if(values.Length == 2)
            {
                if(values[0] is int certificateDaysLeft && values[1] is int uiLabelDaysToWarning)
                {
                    Logger.Information($"Certificate expiration date to left: (CertificateDaysLeft): {certificateDaysLeft}, number of days to warning: (UiLabelDaysToWarning): {uiLabelDaysToWarning}");
                    // The warning is visible only while fewer days remain than the threshold: 10
                    // left with a threshold of 14 gives Visible, while 14 and 14 gives Hidden.
                    if(certificateDaysLeft >= uiLabelDaysToWarning)
                    {
                        return Visibility.Hidden;
                    }
                    return Visibility.Visible;
                }
            }

            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
        }
    }
}
