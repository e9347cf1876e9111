/*
 * Lists the logo colour choices: automatic, white or black.
 */
namespace SyveTor.Components.Shared;

public enum LogoStyle
{
    Automatic,
    White,
    Black
}
