/*
 * Lists the application modules a license can grant, numbered from 100 upward, so WelcomeScreen is
 * 110.
 */
namespace SyveTor.License
{
    public enum ApplicationModule
    {
        PersonControl = 100,
        CovidCheck,
        ExtendedReport,
        ImportExport,
        SafetyInstructionsM,
        SafetyInstructionsD,
        SelfRegister,
        Notification,
        SaltoConnect,
        IcsImport,
        WelcomeScreen
    }
}
