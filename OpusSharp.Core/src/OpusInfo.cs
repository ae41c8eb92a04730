/*
 * Reports the libopus version string from whichever linkage the static-import choice selects; null
 * uses the platform default.
 */
namespace OpusSharp.Core;

public class OpusInfo
{
    public static string Version(bool? useStaticImports = default)
    {
        bool doStaticImports = OpusRuntime.ShouldUseStaticImports(useStaticImports);
        if (!doStaticImports)
            return OpusSharp.Core.Dynamic.OpusInfo.Version();
        else
            return OpusSharp.Core.Static.OpusInfo.Version();
    }
}
