using System;

namespace StarCross
{
    // Summary:
    //     Identifies device-selection event data.
    public class StorageDeviceEventArgs : EventArgs
    {
        // Summary:
        //     Gets or sets the modal dialog-box response to a device-selection
        //     request.
        //
        // Returns:
        //     A response value.
        public StorageDeviceSelectorEventResponse EventResponse { get; set; }
    }
}
