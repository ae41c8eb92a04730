/* Exports the integer-valued encoder ctl that NativeOpus imports; the codec itself is the system libopus. */
#include <opus/opus.h>

int opussharp_encoder_ctl_i(OpusEncoder *st, int request, int value)
{
    return opus_encoder_ctl(st, request, value);
}
