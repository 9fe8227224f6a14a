namespace DesktopApp.FirmwareUpdates
{
    /// <summary>
    /// Firmware.WriteStep: 0 idle, WRITE_STEP while a write runs.
    /// </summary>
    public enum FWStsStep
    {
        WRITE_STEP = 1,
        WriteFinished,
        UpdateError,
    }
}
