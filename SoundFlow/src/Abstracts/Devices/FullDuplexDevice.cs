using System.Diagnostics;
using System.Runtime.InteropServices;
using SoundFlow.Backends.MiniAudio;
using SoundFlow.Backends.MiniAudio.Devices;
using SoundFlow.Backends.MiniAudio.Enums;
using SoundFlow.Enums;
using SoundFlow.Interfaces;
using SoundFlow.Structs;

namespace SoundFlow.Abstracts.Devices;

/// <summary>
/// Represents a full-duplex device that simultaneously plays audio through the provided playback device
/// and captures audio through the provided microphone device, using MiniAudio backend.
/// </summary>
public sealed partial class FullDuplexDevice : AudioDevice
{
    /// <summary>
    /// Starts the full-duplex audio device to begin simultaneous audio playback and capture.
    /// </summary>
    public sealed override void Start()
    {
        // Calls after disposal throw, but a second Start on a running device does nothing.
        if (_disposed)
            throw new ObjectDisposedException(nameof(FullDuplexDevice));

        if (IsRunning) return;

        var result = MiniAudioEngine.Instance.MaResult(Native.ma_device_start(Handle));

        // A failed start is reported as a notification and a trace, not as an exception, and
        // IsRunning stays false.
        if (result != Result.Success)
        {
            Trace.TraceError($"Failed to start full-duplex audio device '{Info.Name}'.");
            PublishNotification(NotificationType.DeviceFailedToStart);
            return;
        }

        IsRunning = true;
        PublishNotification(NotificationType.DeviceStarted);
    }

    /// <summary>
    /// Stops the full-duplex audio device, halting both capture and playback.
    /// </summary>
    public sealed override void Stop()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(FullDuplexDevice));

        // Stopping an idle device does nothing and sends no notification.
        if (!IsRunning) return;

        var result = Native.ma_device_stop(Handle);

        // The native result is a raw int here, so it is compared against the enum cast to int.
        if (result != (int)Result.Success)
        {
            Trace.TraceError($"Failed to stop full-duplex audio device '{Info.Name}'.");
            PublishNotification(NotificationType.DeviceFailedToStop);
            // On a failed stop IsRunning stays true, so a later Stop or Dispose tries to stop
            // again.
            return;
        }

        IsRunning = false;
        PublishNotification(NotificationType.DeviceStopped);
    }

    /// <summary>
    /// Stops the capture and playback devices.
    /// </summary>
    public sealed override void Dispose()
    {
        // Repeated Dispose calls return at once, so the native handle is never released twice.
        if (_disposed) return;

        // The device is stopped before it is uninitialised, so no native callback runs while its
        // memory is being torn down.
        if (IsRunning)
        {
            try
            {
                Stop();
            }
            catch (ObjectDisposedException)
            {
                Trace.TraceError("The device was cancelled while waiting for thread to complete.");
            }
        }

        // The native device must be uninitialised before the memory behind Handle is freed.
        // Zeroing Handle afterwards keeps it from pointing at freed memory.
        Native.ma_device_uninit(Handle);
        Marshal.FreeHGlobal(Handle);
        Handle = IntPtr.Zero;

        // Clearing the callbacks drops the references the device held for the native side.
        _dataCallback = null;
        _stopCallback = null;

        // The flag is set only at the end, so the Stop call above does not throw
        // ObjectDisposedException.
        _disposed = true;
        GC.SuppressFinalize(this);
    }
}
