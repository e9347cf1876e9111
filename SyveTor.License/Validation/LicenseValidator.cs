/*
 * Defines the FluentValidation rules a license must meet before AppLicense.Lock will lock it;
 * AppLicense.Validate reports the same rules. Field rules require the identifiers and the holder
 * and dealer details to be non-empty and the holder e-mail to have a valid form. A custom rule
 * then checks module restrictions for the Base and Full editions and two dependencies between
 * modules.
 */
using FluentValidation;
using FluentValidation.Validators;

namespace SyveTor.License.Validation
{
    internal class LicenseValidator : AbstractValidator<IAppLicense>
    {
        public LicenseValidator()
        {
            // Applies only to Trail licenses, whose module list must be empty; other editions skip
            // this rule.
            RuleFor(p => p.Modules).Empty().When(p => p.Edition == LicenseEdition.Trail)
                .WithMessage("Die 'Demo' Edition darf keine Module enthalten!");

            RuleFor(p => p.SerialNumber).NotEmpty()
                .WithMessage("Die Seriennummer darf nicht leer sein.");
            RuleFor(p => p.LicenseNumber).NotEmpty()
                .WithMessage("Die Lizenznummer darf nicht leer sein.");
            RuleFor(p => p.DeviceId).NotEmpty()
                .WithMessage("Die Hardwarenummer darf nicht leer sein.");

            RuleFor(p => p.Holder.CompanyName).NotEmpty()
                .WithMessage("Der Kundenname darf nicht leer sein.");
            // Only the address format is checked here, with no NotEmpty rule, whereas the dealer
            // e-mail is checked for presence but not format.
            RuleFor(p => p.Holder.EmailAddress).EmailAddress(EmailValidationMode.AspNetCoreCompatible)
                .WithMessage("Die Kunden E-Mail-Adresse ist ungültig.");

            RuleFor(p => p.Supporter.Name).NotEmpty()
                .WithMessage("Der Händlername darf nicht leer sein");
            RuleFor(p => p.Supporter.Address).NotEmpty()
                .WithMessage("Die Händler-Adresse darf nicht leer sein");
            RuleFor(p => p.Supporter.City).NotEmpty()
                .WithMessage("Der Händler-Ort darf nicht leer sein");
            RuleFor(p => p.Supporter.EmailAddress).NotEmpty()
                .WithMessage("Die Händler E-Mail-Adresse darf nicht leer sein");
            RuleFor(p => p.Supporter.PhoneNumber).NotEmpty()
                .WithMessage("Die Händler-Telefonnummer darf nicht leer sein");

            // The rule runs against the whole license, so one rule can add any number of failures,
            // each as a separate entry.
            RuleFor(p => p).Custom(ValidateModules);
        }

        /// <summary>
        /// The checks are independent, so every broken rule is reported, not just the first. They
        /// overlap EditionHelper's Base and Full rules, so they hold for any IAppLicense, not only
        /// one edited through AppLicense's guards.
        /// </summary>
        private static void ValidateModules(IAppLicense license, ValidationContext<IAppLicense> context)
        {
            // Base must not contain any of the six modules checked below.
            if (license.Edition == LicenseEdition.Base
                && license.HasModule(ApplicationModule.SafetyInstructionsD))
                context.AddFailure(
                    $"Das Modul 'Sicherheitsbelehrung (Digital)' darf nicht in der Edition '{LicenseEdition.Base}' verwendet werden");

            if (license.Edition == LicenseEdition.Base
                && license.HasModule(ApplicationModule.SelfRegister))
                context.AddFailure(
                    $"Das Modul 'Selbstregistrierung' darf nicht in der Edition '{LicenseEdition.Base}' verwendet werden");

            if (license.Edition == LicenseEdition.Base
                && license.HasModule(ApplicationModule.PersonControl))
                context.AddFailure(
                    $"Das Modul 'Personenkontrolle' darf nicht in der Edition '{LicenseEdition.Base}' verwendet werden");

            if (license.Edition == LicenseEdition.Base
                && license.HasModule(ApplicationModule.SaltoConnect))
                context.AddFailure(
                    $"Das Modul 'Salto' darf nicht in der Edition '{LicenseEdition.Base}' verwendet werden");
            if (license.Edition == LicenseEdition.Base
                && license.HasModule(ApplicationModule.IcsImport))
                context.AddFailure(
                    $"Das Modul 'Ics Import' darf nicht in der Edition '{LicenseEdition.Base}' verwendet werden");

            if (license.Edition == LicenseEdition.Base
                && license.HasModule(ApplicationModule.CovidCheck))
                context.AddFailure(
                    $"Das Modul 'Covid-Check' darf nicht in der Edition '{LicenseEdition.Base}' verwendet werden");

            // Full must contain the same three modules that EditionHelper marks as required for
            // it.
            if (license.Edition == LicenseEdition.Full
                && !license.HasModule(ApplicationModule.Notification))
                context.AddFailure(
                    $"Das Modul 'Benachrichtigungen' muss in der Edition '{LicenseEdition.Full}' vorhanden sein");

            if (license.Edition == LicenseEdition.Full
                && !license.HasModule(ApplicationModule.SafetyInstructionsM))
                context.AddFailure(
                    $"Das Modul 'Sicherheitsbelehrung (Manuell)' muss in der Edition '{LicenseEdition.Full}' vorhanden sein");

            if (license.Edition == LicenseEdition.Full
                && !license.HasModule(ApplicationModule.ImportExport))
                context.AddFailure(
                    $"Das Modul 'Import/Export' muss in der Edition '{LicenseEdition.Full}' vorhanden sein");

            // These dependencies apply to every edition. Through AppLicense only Full can hold
            // CovidCheck or PersonControl, so a Full license with CovidCheck but without
            // SelfRegister fails Lock.
            if (license.HasModule(ApplicationModule.CovidCheck) && !license.HasModule(ApplicationModule.SelfRegister))
                context.AddFailure("Das Modul 'Covid-Check' benötigt das Modul 'Selbsregistrierung'");

            if (license.HasModule(ApplicationModule.PersonControl) && !license.HasModule(ApplicationModule.SaltoConnect))
                context.AddFailure("Das Modul 'Personenkontrolle' benötigt das Modul 'Salto'");
        }
    }
}
