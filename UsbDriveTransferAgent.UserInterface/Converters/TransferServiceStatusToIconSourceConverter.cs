/*
 * Picks the status icon image from two bound values: the transfer service state and the current
 * process type. A stopped service shows the disabled icon. A running service shows the idle icon
 * when the process type is Idle, and the uploading icon otherwise. Input that is not exactly two
 * parsable values gives UnsetValue, and ConvertBack yields UnsetValue for both sources.
 */
namespace UsbDriveTransferAgent.UserInterface.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Common.Contracts;

    using UsbDriveTransferAgent.UserInterface.Enums;

    public class TransferServiceStatusToIconSourceConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Both values are matched by their text, so either enum instances or their names as
            // strings parse; a null element would throw on ToString.
            if (values.Length == 2
                && Enum.TryParse(typeof(TransferServiceState), values[0].ToString(),
                out var transferServiceStatus)
                && Enum.TryParse(typeof(ProcessType), values[1].ToString(),
                out var processType))
            {
                // Set icon based on binding value.
                string iconFileLocation;
                
                if (transferServiceStatus is TransferServiceState state)
                {
                    switch(state)
                    {
                        case TransferServiceState.Stopped:
                            iconFileLocation = "pack://application:,,,/Assets/disabled.ico";
                            break;

                        case TransferServiceState.Running:
                            if(processType is ProcessType t && t == ProcessType.Idle)
                            {
                                iconFileLocation = "pack://application:,,,/Assets/idle.ico";
                            }
                            else
                            {
                                iconFileLocation = "pack://application:,,,/Assets/uploading.ico";
                            }
                            break;

                        // Reached by state values outside the two named members, such as numeric
                        // text that parses to an undefined number; these show the uploading icon.
                        default:
                            iconFileLocation = "pack://application:,,,/Assets/uploading.ico";
                            break;
                    }
                }
                else
                {
                    iconFileLocation = "pack://application:,,,/Assets/uploading.ico";
                }

                // The pack URIs resolve to icon files built into the application's resources.
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(iconFileLocation, UriKind.Absolute));
            }
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[]
            {
                DependencyProperty.UnsetValue,
                DependencyProperty.UnsetValue,
            };
        }

    }
}
