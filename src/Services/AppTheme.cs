namespace Keyboardinator.Services;

internal enum AppTheme
{
    Light,
    Dark
}
