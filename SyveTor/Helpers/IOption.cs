/*
 * Declares the -l command-line flag, false by default, for option classes.
 */
using CommandLine;

namespace SyveTor.Helpers;

internal interface IOption
{
    [Option('l', Default = false, HelpText = "Use CWD as data path.")]
    public bool UseLocalDataPath { get; set; }
}
