/*
 * Raised by the static coders with the name of a negative libopus status.
 */
namespace OpusSharp.Core;

public class OpusException : Exception
{
    public OpusException(string message) : base(message)
    {
    }
}
