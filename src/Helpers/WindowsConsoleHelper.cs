/*
 * On Windows, gives the process a new console through kernel32's AllocConsole, which fails if the
 * process already has one.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace GeckoEngine.Helpers;

[SupportedOSPlatform("windows")]
public static partial class WindowsConsoleHelper
{
    [LibraryImport("kernel32")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool AllocConsole();

    public static void AllocateConsole() => AllocConsole();
}
