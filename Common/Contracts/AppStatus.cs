using System.Collections.Generic;

namespace Common.Contracts
{
    /// <summary>
    /// Contract used for transferring AppStatus object to and forth between UI and service
    /// </summary>
    public class AppStatus
    {
        /// <summary>
        /// Carries one full snapshot of service state to the UI, serialized with the camel-case
        /// options.
        /// </summary>
        public ProcessStatus ProcessStatus { get; set; }
        public List<EventStatus> EventList { get; set; }
        public List<StateCaptureStatus> StateCaptureList { get; set; }
        public CertificateStatus CertificateStatus { get; set; }
    }
}
