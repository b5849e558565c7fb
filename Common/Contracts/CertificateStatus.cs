/*
 * Holds an optional expiration date, a USB plugged-in flag, and separate day-count warning
 * thresholds for tray, UI label and message box.
 */
using System;

namespace Common.Contracts
{
    public record CertificateStatus
    {
        public DateTime? ExpirationDate { get; set; }
        public bool IsUsbPluggedIn { get; set; }
        public int TrayDaysToWarning { get; set; }
        public int UiLabelDaysToWarning { get; set; }
        public int MessageBoxDaysToWarning { get; set; }
    }
}
