/*
 * Names the logo colour choices: automatic, or forced white or black.
 */
namespace SyveTor.Components;

public enum LogoStyle
{
	Automatic,
	White,
	Black
}
