/*
 * Holds three settable day counts for tray, UI label and message-box certificate expiry warnings.
 */
namespace TransferService.Application.Configuration;

public class CertificateExpirationDateNotificationConfiguration
{
    public int TrayDaysToWarning { get; set; }
    public int UiLabelDaysToWarning { get; set; }
    public int MessageBoxDaysToWarning { get; set; }
}
