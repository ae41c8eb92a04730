using System.Runtime.CompilerServices;

namespace OpusSharp.Core.SafeHandlers
{
    /// <summary>
    /// Provides a safe handle for static opus decoders.
    /// </summary>
    public sealed partial class StaticOpusDecoderSafeHandle : OpusDecoderSafeHandle
    {
        /// <summary>
        /// Initializes a new instance of <see cref="StaticOpusDecoderSafeHandle" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StaticOpusDecoderSafeHandle() : base()
        {
        }
    }

    /// <summary>
    /// Represents a safe handle for static Opus encoder operations.
    /// </summary>
    /// <remarks>This class extends <see cref="OpusEncoderSafeHandle"/> and is used for a static Opus encoder instance.
    /// This class is sealed and cannot be inherited further.</remarks>
    public sealed partial class StaticOpusEncoderSafeHandle : OpusEncoderSafeHandle
    {
        /// <summary>
        /// Initializes a new instance of <see cref="StaticOpusEncoderSafeHandle" />.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StaticOpusEncoderSafeHandle() : base()
        {
        }
    }
}
