/*
 * Validates a parsed command-line configuration with FluentValidation rules that are all
 * registered in the constructor, and so depend on which branch a configuration falls into.
 * Revoking and registering are mutually exclusive branches chosen by the revoke flag. Within
 * registration, identity manager type and the on-prem flag decide whether certificate import must
 * be disabled or fully specified. The two certificate helpers only add rules, so they must be
 * called inside the constructor's When blocks to inherit those conditions. The static checks and
 * the CSR template parser back the Must rules.
 */
using System.Text.RegularExpressions;
using FluentValidation;
using PELRAVEL.EL.AgentRegistration.Cli.Configuration;
using PELRAVEL.EL.AgentRegistration.Cli.Models;

namespace PELRAVEL.EL.AgentRegistration.Cli.Validators;

public partial class ConfigurationValidator : AbstractValidator<Configuration.Configuration>
{
    public ConfigurationValidator()
    {
        RuleFor(x => x.AgencyId).NotEqual(Guid.Empty).WithMessage("Invalid arguments. AgencyId must be set.");
        // A certificate common name is needed only when no installation package path is given and
        // the identity manager is not Vmex.
        When(x => string.IsNullOrEmpty(x.RegistrationConfig.InstallationPackagePath) && x.IdentityManagerType != IdentityManagerType.Vmex, () =>
        {
            RuleFor(x => x.CertificateCommonName).NotEmpty().WithMessage("Invalid arguments. Certificate common name must be set.");
        });

        // The revoke and register blocks are complementary, so exactly one of them applies to any
        // configuration.
        When(x => x.RevokeConfig.IsRevoke, () =>
        {
            RuleFor(x => x.RevokeConfig.AgentId).NotEmpty().WithMessage("Invalid arguments. When revoking, agent id must be set.");
            RuleFor(x => x.RegistrationConfig.AgentName).Empty().WithMessage("Invalid arguments. When revoking, agent name cannot be set.");
            RuleFor(x => x.RegistrationConfig.AgentType).Equal(AgentType.Unknown).WithMessage("Invalid arguments. When revoking, agent type cannot be set.");
            RuleFor(x => x.RegistrationConfig.Code).Empty().WithMessage("Invalid arguments. When revoking, code cannot be set.");
            RuleFor(x => x.IdentityManagerType).Must(x => x != IdentityManagerType.Vmex).WithMessage("Invalid arguments. Unsupported IdentityManagerType");
            CertificateInstallationInNotValidContext("revoking");
        });

        When(x => !x.RevokeConfig.IsRevoke, () =>
        {
            RuleFor(x => x.RevokeConfig.AgentId).Empty().WithMessage("Invalid arguments. When registering, agent id cannot be set.");
            RuleFor(x => x.RegistrationConfig.AgentName).NotEmpty().WithMessage("Invalid arguments. When registering, agent name must be set.");
            RuleFor(x => x.RegistrationConfig.AgentType).NotEqual(AgentType.Unknown).WithMessage("Invalid arguments. When registering, agent type must be set.");
            RuleFor(x => x.RegistrationConfig.Code).NotEmpty().WithMessage("Invalid arguments. When registering, code must be set.");

            // Non-Vmex registration: on-prem forbids certificate import, otherwise import settings
            // are checked by CertificateInstallation.
            When(x => x.IdentityManagerType != IdentityManagerType.Vmex, () =>
            {
                When(x => x.OnPrem, () =>
                {
                    CertificateInstallationInNotValidContext("registering on-prem");
                });
                When(x => !x.OnPrem, CertificateInstallation);
            });
        });

        When(x => x.IdentityManagerType == IdentityManagerType.Vmex, () =>
        {
            RuleFor(x => x.CsrTemplate).NotEmpty().WithMessage("Invalid arguments. When registering, csr template must be set.");
            RuleFor(x => x.CsrTemplate).Must(IsValidCsrTemplate).WithMessage("Certificate name can only contain letters, numbers, hyphens, underscores, and dots.");
            RuleFor(x => x.BaseUri).Must(IsValidUri!).WithMessage("Invalid arguments. BaseUri must be a valid URI.");

            // IsInEnum and Equal are separate checks; the message is attached to the Equal check
            // only.
            RuleFor(x => x.RegistrationConfig.ImportCertificateMode).IsInEnum().Equal(x => ImportCertificateMode.WindowsStore).WithMessage("Invalid arguments. Import certificate must be Windows Store.");
        });
    }

    /// <summary>
    /// Adds rules that make the import certificate name required and well-formed when import is
    /// enabled, and forbidden when it is disabled.
    /// </summary>
    private void CertificateInstallation()
    {
        When(x => x.RegistrationConfig.ImportCertificateMode != ImportCertificateMode.Disabled, () =>
        {
            RuleFor(x => x.RegistrationConfig.ImportCertificateCommonName).NotNull().WithMessage("Invalid arguments. When registering, certificate name must be set.");
            RuleFor(x => x.RegistrationConfig.ImportCertificateCommonName).NotEmpty().WithMessage("Invalid arguments. When registering, certificate name must be set.");
            // This rule runs independently of the NotNull rule above, so a null name also reaches
            // IsValidCommonName, which returns false for null.
            RuleFor(x => x.RegistrationConfig.ImportCertificateCommonName).Must(x => IsValidCommonName(x!)).WithMessage("Certificate name can only contain letters, numbers, hyphens, underscores, and dots.");
        });

        When(x => x.RegistrationConfig.ImportCertificateMode == ImportCertificateMode.Disabled, () =>
        {
            RuleFor(x => x.RegistrationConfig.ImportCertificateCommonName).Null().WithMessage("Invalid arguments. When not importing, certificate name can't be set.");
        });
    }

    /// <summary>
    /// Forbids certificate import; the context text is inserted into both messages, e.g. "When
    /// revoking, import certificate must be disabled."
    /// </summary>
    private void CertificateInstallationInNotValidContext(string when)
    {
        RuleFor(x => x.RegistrationConfig.ImportCertificateMode).IsInEnum().Equal(x => ImportCertificateMode.Disabled).WithMessage($"Invalid arguments. When {when}, import certificate must be disabled.");
        RuleFor(x => x.RegistrationConfig.ImportCertificateCommonName).Null().WithMessage($"Invalid arguments. When {when}, import certificate name can't be set.");
    }

    private static bool IsValidCommonName(string input)
    {
        return input != null && GetCommonNameRegex().IsMatch(input);
    }

    private static bool IsValidUri(Uri uri)
    {
        // The Uri must round-trip as an absolute URI; a relative Uri such as "api/v1" fails.
        return uri != null && Uri.TryCreate(uri.ToString(), UriKind.Absolute, out _);
    }

    /// <summary>
    /// Matches one or more ASCII letters, digits, hyphens or dots, with a 5000 ms match timeout; an
    /// empty string fails because of the +.
    /// </summary>
    [GeneratedRegex("^[a-zA-Z0-9\\-.]+$", RegexOptions.Singleline | RegexOptions.CultureInvariant, 5000)]
    private static partial Regex GetCommonNameRegex();

    /// <summary>
    /// Parses a slash-separated subject such as "/CN=agent-01/O=Org" into ["CN=agent-01", "O=Org"];
    /// it succeeds only if every part is key=value and a valid CN is present.
    /// </summary>
    private bool IsValidCsrTemplate(string? input)
    {
        if (string.IsNullOrWhiteSpace(input)) return false;

        string[] parts = input.Split('/', StringSplitOptions.RemoveEmptyEntries);

        bool hasCommonName = false;

        foreach (string part in parts)
        {
            if (!part.Contains('=') || part.Split('=').Length != 2)
            {
                return false;
            }

            string[] keyValue = part.Split('=', 2);

            switch (keyValue[0])
            {
                case "CN":
                    hasCommonName = true;
                    // "CN=" passes the split check but gives an empty value, which the regex
                    // rejects.
                    if (!IsValidCommonName(keyValue[1]))
                    {
                        return false;
                    }
                    break;
                // Keys other than CN are accepted without checking their values.
                default:
                    break;
            }
        }

        // A template with no CN part, such as "/O=Org", is rejected.
        return hasCommonName;
    }
}
