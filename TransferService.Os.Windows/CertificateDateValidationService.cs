using Microsoft.Extensions.Logging;
using System;
using TransferService.Application.Interfaces.Infrastructure;
using TransferService.Application.Interfaces.Presentation.Status;
using TransferService.Certificte;

namespace TransferService.Os.Windows
{
    /// <summary>
    /// Keeps the status tracker's certificate expiration date and USB presence flag in step with
    /// monitoring start and with drive plug-in and plug-out.
    /// </summary>
    public class CertificateDateValidationService : ICertificateDateValidationService
    {
        private readonly ILogger<CertificateDateValidationService> _logger;
        private readonly IStatusTracker _statusTracker;
        private readonly ICertificateStore _certificateStore;

        /// <summary>
        /// Creates an instance of <see cref="CertificateDateValidationService"/>.
        /// </summary>
        /// <param name="logger">Logger instance.</param>
        /// <param name="statusTracker">Status tracker instance.</param>
        public CertificateDateValidationService(ILogger<CertificateDateValidationService> logger,
                                                IStatusTracker statusTracker,
                                                ICertificateStore certificateStore)
        {
            _logger = logger;
            _statusTracker = statusTracker;
            _certificateStore = certificateStore;
        }

        /// <summary>
        /// Displays how many days are left before the certificate expires and updates the status tracker.
        /// </summary>
        public void OnStart()
        {
            _logger.LogInformation("Starting Certificate Expiration monitoring...");

            var (expirationDate, daysToExpiration) = GetCertificateProperties();
            _statusTracker.CertificateExpirationDate = expirationDate;

            // A value of zero means less than one whole day remains, which is reported as already
            // expired.
            if (daysToExpiration <= 0)
            {
                _logger.LogError($"Certificate has expired on {expirationDate:d}.");
            }
            else
            {
                _logger.LogInformation($"Certificate will expire in {daysToExpiration} days, on {expirationDate:d}.");
            }
        }

        /// <summary>
        /// Updates the status tracker when a USB drive is plugged in.
        /// </summary>
        public void OnPlugInUsb()
        {
            // Throws when the store cannot return a date, and in that case the plugged-in flag is
            // left unchanged.
            var expirationDate = GetCertificateProperties().expirationDate;
            _statusTracker.CertificateExpirationDate = expirationDate;
            _statusTracker.IsUsbPluggedIn = true;
        }

        /// <summary>
        /// Clears the expiration date and updates the USB plugged-in status in the status tracker.
        /// </summary>
        public void OnPlugOutUsb()
        {
            // Setting the default DateTime here means that no expiration date is known.
            _statusTracker.CertificateExpirationDate = default;
            _statusTracker.IsUsbPluggedIn = false;
        }

        private (DateTime expirationDate, int daysToExpiration) GetCertificateProperties()
        {
            var expirationDate = _certificateStore.GetCertificateExpirationDate();

            if (expirationDate is not null)
            {
                // Floor rounds partial days down, so 2.9 days left gives 2 and 0.5 days left gives
                // 0; a date already in the past gives a negative number.
                return ((DateTime)expirationDate, (int)Math.Floor(((DateTime)expirationDate - DateTime.Now).TotalDays));
            }

            // A null expiration date is treated as a hard failure rather than as a default value.
            throw new Exception("Cannot read certificate's expiration date.");
        }
    }
}
