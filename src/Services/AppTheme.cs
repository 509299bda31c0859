namespace TorreVik.Services;

/// <summary>
/// The app's colour theme; System follows the operating system.
/// </summary>
public enum AppTheme
{
    System,
    Light,
    Dark,
}
