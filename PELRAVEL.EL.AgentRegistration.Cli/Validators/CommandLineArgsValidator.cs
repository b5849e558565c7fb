/*
 * Checks the raw command-line token array with FluentValidation before it is used. The constructor
 * registers two conditional rule sets and then a rule that every key has a value. One set applies
 * when an installation package path key is present. The other applies when the identity manager
 * type value names Vmex. Any token starting with '-' counts as a key, and the token after it is
 * read as its value. Each mode demands its required keys and rejects any key outside its own
 * allowed list.
 */
using FluentValidation;
using PELRAVEL.EL.AgentRegistration.Cli.Configuration;

namespace PELRAVEL.EL.AgentRegistration.Cli.Validators
{
    /// <summary>
    /// Validates parameters from comand line
    /// </summary>
    internal class CommandLineArgsValidator : AbstractValidator<string[]>
    {
        internal CommandLineArgsValidator()
        {
            // Rules run in the order they are registered, and the first failing rule ends
            // validation, so only one message is reported. The missing-value rule is registered
            // last, so it is reached only when the mode rules pass.
            ClassLevelCascadeMode = CascadeMode.Stop;

            When(args => args.Contains("-p") || args.Contains("--installationPackagePath"), () =>
            {
                ValidateInstallationPackage();
            });

            // The value is compared with the enum member name by exact, case-sensitive string
            // equality. If both -p and Vmex are given, each mode requires keys that the other's
            // allowed list rejects, so that combination always fails.
            When(args => GetArgumentValue(args, "-imt") == IdentityManagerType.Vmex.ToString() || GetArgumentValue(args, "--identityManagerType") == IdentityManagerType.Vmex.ToString(), () =>
            {
                ValidateVmexArguments();
            });

            // Example: for ["-c", "--name", "agent"], "-c" is followed by a key, so its value
            // reads as null and the message names "-c". Non-key tokens pass on their own.
            RuleFor(args => args)
                .Must(args => Array.TrueForAll(args, arg => (IsArgKey(arg) && !string.IsNullOrEmpty(GetArgumentValue(args, arg))) || !IsArgKey(arg)))
                .WithMessage(args => $"Invalid argument: {Array.Find(args, arg => IsArgKey(arg) && string.IsNullOrEmpty(GetArgumentValue(args, arg)))}. All arguments must have a value.");
        }

        private void ValidateInstallationPackage()
        {
            // The common keys are copied into a new list before the keys specific to this mode are
            // added.
            var allowedArgNames = new List<string>(GetCommonArgs())
            {
            "-p",
            "--installationPackagePath",
            "--importCertificateMode",
            "--importCertificateCommonName"
            };

            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => args.Contains("-p") || args.Contains("--installationPackagePath"))
                .WithMessage("Invalid arguments. When using installation package, path must be set.");

            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => args.Contains("-c") || args.Contains("--code"))
                .WithMessage("Invalid arguments. When using installation package, code must be set.");

            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => args.Contains("-n") || args.Contains("--name"))
                .WithMessage("Invalid arguments. When using installation package, agent name must be set.");

            // Only keys are checked here and values are skipped. For example, "-a 5" fails because
            // "-a" is not allowed in this mode.
            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => Array.TrueForAll(args, arg => (IsArgKey(arg) && allowedArgNames.Contains(arg)) || !IsArgKey(arg)))
                .WithMessage("Invalid arguments. When using installation package, path, code and agent name must be set. You can use also import certificate arguments.");
        }

        private void ValidateVmexArguments()
        {
            var allowedArgNames = new List<string>(GetCommonArgs())
            {
            "-a",
            "--AgencyId",
            "-t",
            "--type",
            "-ct",
            "--csrTemplate",
            "--url"
            };

            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => args.Contains("-c") || args.Contains("--code"))
                .WithMessage("Invalid arguments. When using VMEX Client, code must be set.");

            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => args.Contains("-n") || args.Contains("--name"))
                .WithMessage("Invalid arguments. When using VMEX Client, agent name must be set.");

            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => args.Contains("-t") || args.Contains("--type"))
                .WithMessage("Invalid arguments. When using VMEX Client, agent type must be set.");

            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => args.Contains("-a") || args.Contains("--AgencyId"))
                .WithMessage("Invalid arguments. When using VMEX Client, agency Id must be set.");

            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => args.Contains("-ct") || args.Contains("--csrTemplate"))
                .WithMessage("Invalid arguments. When using VMEX Client, csr template must be set.");

            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => args.Contains("-imt") || args.Contains("--identityManagerType"))
                .WithMessage("Invalid arguments. When using VMEX Client, identity manager type must be set.");

            // "--url" and "--importCertificateMode" have no short form, so only the long key
            // satisfies these two rules.
            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => args.Contains("--url"))
                .WithMessage("Invalid arguments. When using VMEX Client, uri must be set.");

            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => args.Contains("--importCertificateMode"))
                .WithMessage("Invalid arguments. When using VMEX Client, ImportCertificateMode must be set.");

            // This runs after the required-key rules, so with the first failure stopping
            // validation it only reports keys that belong to neither list.
            RuleFor(args => args)
                .Cascade(CascadeMode.Continue)
                .Must(args => Array.TrueForAll(args, arg => (IsArgKey(arg) && allowedArgNames.Contains(arg)) || !IsArgKey(arg)))
                .WithMessage("Invalid arguments. When using vmex, code, agencyId, agent name, agent type, identityManagerType, csr template, uri, importCertificateMode must be set.");
        }


        private static bool IsArgKey(string arg)
        {
            // A value that itself starts with '-', such as a negative number, counts as a key, so
            // the key before it fails the missing-value rule.
            return arg.StartsWith('-');
        }


        private static List<string> GetCommonArgs()
        {
            // A fresh list is returned on each call, so callers can add mode keys without
            // affecting each other.
            return new(8) { "-c", "--code", "-n", "--name", "--debug", "-imt", "--identityManagerType", "--importCertificateMode" };
        }


        /// <summary>
        /// Returns the token after argName. It returns null when argName is the last token, when
        /// the next token is a key, or when args is empty.
        /// </summary>
        private static string? GetArgumentValue(string[] args, string argName)
        {
            try
            {
                // This takes the first token equal to the name, so "-c" does not match "-ct".
                var argIndex = Array.FindIndex(args, arg => arg == argName);
                // When argName is absent, FindIndex gives -1 and this reads args[0]. The result is
                // then null only if args is empty or args[0] is a key.
                var argValue = args[argIndex + 1];

                // The exception thrown here is caught below and only turns the result into null.
                if (IsArgKey(argValue))
                {
                    // Missing argument in command line
                    throw new ArgumentNullException(argName);
                }
                return argValue;
            }
            catch (ArgumentNullException)
            {
                return null;
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
        }
    }
}
