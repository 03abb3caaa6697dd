/*
 * Allows at most one update at a time through a single-slot gate that is entered without waiting.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Keyboardinator.Services;

internal static class AppUpdateCoordinator
{
    private static readonly SemaphoreSlim UpdateGate = new(1, 1);

    public static Task<bool> TryEnterAsync()
    {
        return UpdateGate.WaitAsync(0);
    }

    /// <summary>
    /// Call only after TryEnterAsync returned true; an extra Release throws SemaphoreFullException.
    /// </summary>
    public static void Leave()
    {
        UpdateGate.Release();
    }
}
