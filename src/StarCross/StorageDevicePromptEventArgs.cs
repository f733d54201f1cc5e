using System;

namespace StarCross
{
    // Summary:
    //     Identifies event data that describes the storage device selection prompt.
    public class StorageDevicePromptEventArgs : EventArgs
    {
        // Summary:
        //     Gets or sets true to prompt for storage device selection; otherwise,
        //     false.
        //
        // Returns:
        //     true to prompt for storage device selection; otherwise, false.
        public bool PromptForDevice { get; set; }
    }
}
