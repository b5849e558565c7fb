namespace UsbDriveTransferAgent.UserInterface.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    using Common.Contracts;

    using UsbDriveTransferAgent.UserInterface.Enums;

    /// <summary>
    /// Produces tooltip text for the same two bound values, using the same branches as
    /// TransferServiceStatusToIconSourceConverter. It returns "Transfer service stopped", "Idle"
    /// for a running service with process type Idle, and "Transferring data..." otherwise.
    /// </summary>
    public class TransferServiceStatusToTooltipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but exactly two values whose text parses as TransferServiceState and
            // ProcessType gives UnsetValue.
            if (values.Length == 2
                && Enum.TryParse(typeof(TransferServiceState), values[0].ToString(),
                out var transferServiceStatus)
                && Enum.TryParse(typeof(ProcessType), values[1].ToString(),
                out var processType))
            {
                string text;
                if (transferServiceStatus is TransferServiceState state)
                {
                    switch (state)
                    {
                        case TransferServiceState.Stopped:
                            text = "Transfer service stopped";
                            break;

                        case TransferServiceState.Running:
                            // Every process type other than Idle, including Upload and Download,
                            // counts as transferring while the service runs.
                            if (processType is ProcessType t && t == ProcessType.Idle)
                            {
                                text = "Idle";
                            }
                            else
                            {
                                text = "Transferring data...";
                            }
                            break;

                        // Covers state values outside the named members, such as numeric text that
                        // parses to an undefined number.
                        default:
                            text = "Transferring data...";
                            break;
                    }
                }
                else
                {
                    text = "Transferring data...";
                }
                return text;
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// The binding is one-way: both sources receive UnsetValue.
        /// </summary>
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
