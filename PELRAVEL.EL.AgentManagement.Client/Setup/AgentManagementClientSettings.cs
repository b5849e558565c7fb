using System;
using System.Security.Cryptography.X509Certificates;
using PELRAVEL.EL.AgentManagement.Client.Interfaces;

namespace PELRAVEL.EL.AgentManagement.Client.Setup;

/// <summary>
/// Agent Management API Client settings.
/// </summary>
public class AgentManagementClientSettings
{
    /// <summary>
    /// The base URL of the Agent Management API.
    /// </summary>
    public Uri BaseUrl { get; set; } = default!;

    /// <summary>
    /// The agency Id.
    /// </summary>
    public Guid AgencyId { get; set; } = default!;

    /// <summary>
    /// Base64 encoded certificate data in PKCS #12 format.
    /// </summary>
    public string CertificateData { get => _certificateData; set => _certificateData = value; }

    /// <summary>
    /// The password for the certificate data.
    /// </summary>
    public string CertificatePassword { get => _certificatePassword; set => _certificatePassword = value; }

    /// <summary>
    /// Use an X509Certificate2 instance instead of certificate data and password.
    /// </summary>
    public X509Certificate2 Certificate { get; set; } = default!;

    /// <summary>
    /// Is the API on premise?
    /// </summary>
    public bool IsOnPremise { get; set; }

    private string _certificateData = default!;
    private string _certificatePassword = default!;
}
