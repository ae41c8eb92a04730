/*
 * Reads the version string from the statically linked library; a null pointer yields an empty
 * string.
 */
using System.Runtime.InteropServices;

namespace OpusSharp.Core.Static;

public class OpusInfo
{
    public static unsafe string Version()
    {
        return Marshal.PtrToStringAnsi((nint)StaticNativeOpus.
            opus_get_version_string()) ?? "";
    }
}
