using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace StarCross
{
    /// <summary>
    /// The answer a DeviceSelectorCanceled or DeviceDisconnected handler gives: Force shows the
    /// selector again, Cancel leaves the manager without a device.
    /// </summary>
    public enum StorageDeviceSelectorEventResponse
    {
        Cancel,
        Force
    }

    /// <summary>
    /// Holds the storage device the game saves to. PromptForDevice shows the selector for
    /// PlayerToPrompt on the next Update; a cancelled selector or a removed device raises its event
    /// and, when a handler answers Force, prompts again.
    /// </summary>
    public class StorageDeviceManager : GameComponent
    {
        private bool showSelector;

        public StorageDevice Device { get; private set; }

        public PlayerIndex PlayerToPrompt { get; set; }

        public event EventHandler<StorageDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<StorageDeviceEventArgs> DeviceDisconnected;

        public StorageDeviceManager(Game game)
            : base(game)
        {
            PlayerToPrompt = PlayerIndex.One;
        }

        public void PromptForDevice()
        {
            showSelector = true;
        }

        public override void Update(GameTime gameTime)
        {
            if (Device != null && !Device.IsConnected)
            {
                Device = null;
                if (Raise(DeviceDisconnected) == StorageDeviceSelectorEventResponse.Force)
                    showSelector = true;
            }

            if (showSelector)
            {
                showSelector = false;
                StorageDevice.BeginShowSelector(PlayerToPrompt, SelectorClosed, null);
            }

            base.Update(gameTime);
        }

        private void SelectorClosed(IAsyncResult result)
        {
            Device = StorageDevice.EndShowSelector(result);
            if (Device == null && Raise(DeviceSelectorCanceled) == StorageDeviceSelectorEventResponse.Force)
                showSelector = true;
        }

        private StorageDeviceSelectorEventResponse Raise(EventHandler<StorageDeviceEventArgs> handler)
        {
            StorageDeviceEventArgs args = new StorageDeviceEventArgs();
            if (handler != null)
                handler(this, args);
            return args.EventResponse;
        }
    }
}
