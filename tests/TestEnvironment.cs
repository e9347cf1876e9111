using System.Runtime.CompilerServices;

// The tests share one program (TestApp) and its licence state: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyveTor.Tests;

/// <summary>One data folder, printer list and print output for the whole test run (AppHelpers reads them process-wide).</summary>
public static class TestEnvironment
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), $"syvetor-tests-{Environment.ProcessId}");

    [ModuleInitializer]
    public static void Init()
    {
        Environment.SetEnvironmentVariable("SYVETOR_DATA", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("SYVETOR_PRINTERS", "Badge Printer");
        Environment.SetEnvironmentVariable("SYVETOR_PRINT_OUT", Path.Combine(Root, "printed"));
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Root, true);
    }
}
