/*
 * Turns a process type value into a status word for display, such as Upload to "Uploading" and
 * Download to "Retrieving". Text that does not parse as a ProcessType gives UnsetValue, and
 * ConvertBack does nothing.
 */
namespace UsbDriveTransferAgent.UserInterface.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using Common.Contracts;

    public class ProcessTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Going through value.ToString() lets both the enum itself and its name as a string
            // parse.
            var result = Enum.TryParse(typeof(ProcessType), value.ToString(), out var processType);
            if (!result)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            if (processType is ProcessType p)
            {
                // Members without an entry here, Idle among them, show their enum name.
                var text = p switch
                {
                    ProcessType.Upload => "Uploading",
                    ProcessType.Download => "Retrieving",
                    ProcessType.SeamlessUpgrade => "Seamless Upgrade",
                    _ => processType.ToString(),
                };

                return text;
            }

            return System.Windows.DependencyProperty.UnsetValue;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
