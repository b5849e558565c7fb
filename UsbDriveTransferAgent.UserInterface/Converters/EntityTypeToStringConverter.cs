/*
 * Turns an entity type value into a lowercase label for display by matching on the value's text
 * with Enum.TryParse. Text that does not parse gives UnsetValue, and ConvertBack does nothing.
 */
namespace UsbDriveTransferAgent.UserInterface.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    using Common.Contracts;

    public class EntityTypeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parsing value.ToString() accepts either an EntityType or its name as a string;
            // Enum.TryParse also accepts numeric text.
            var result = Enum.TryParse(typeof(EntityType), value.ToString(), out var entityType);
            if (!result)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }

            if (entityType is EntityType e)
            {
                // Members without a phrase here fall back to their enum name.
                var text = e switch
                {
                    EntityType.RecordingEvent => "event",
                    EntityType.RecordingEventStatus => "event status",
                    EntityType.StateCapture => "state capture",
                    EntityType.StateCaptureStatus => "state capture status",
                    _ => entityType.ToString(),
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
