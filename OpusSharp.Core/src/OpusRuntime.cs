/*
 * Decides between static and dynamic native binding: an explicit choice wins, and otherwise only
 * iOS counts as statically linked.
 */
using System.Runtime.InteropServices;

namespace OpusSharp.Core;

internal static class OpusRuntime
{
    public static bool ShouldUseStaticImports(bool? useStaticImports)
        => useStaticImports ?? IsStaticallyLinkedPlatform();

    private static bool IsStaticallyLinkedPlatform()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Create("IOS"));
    }
}
