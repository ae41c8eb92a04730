/*
 * Reads the version string through NativeOpus, or an empty string when the conversion gives null.
 */
using System.Runtime.InteropServices;

namespace OpusSharp.Core.Dynamic;

public class OpusInfo
{
    public static unsafe string Version()
    {
        return Marshal.PtrToStringAnsi((nint)NativeOpus.opus_get_version_string()) ?? "";
    }
}
