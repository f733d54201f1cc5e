// Stand-in for XNA's Microsoft.Xna.Framework.Storage (MonoGame has none): one storage device
// backed by a real folder, StorageDevice.StorageRoot, and containers that are its subfolders.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        /// <summary>The folder that holds every container. Tests point it elsewhere.</summary>
        public static string StorageRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "SavedGames");

        private readonly string root;

        private StorageDevice(string root)
        {
            this.root = root;
        }

        public bool IsConnected
        {
            get { return Directory.Exists(root); }
        }

        /// <summary>With one device there is nothing to choose: the device for the storage root,
        /// or null when its folder cannot be made.</summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            StorageDevice device;
            try
            {
                Directory.CreateDirectory(StorageRoot);
                device = new StorageDevice(StorageRoot);
            }
            catch (Exception)
            {
                device = null;
            }
            return Completed(device, callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Completed(new StorageContainer(displayName, Path.Combine(root, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }

        private static IAsyncResult Completed(object value, AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult(value, state);
            if (callback != null)
                callback(result);
            return result;
        }

        private sealed class CompletedResult : IAsyncResult
        {
            public readonly object Value;

            public CompletedResult(object value, object state)
            {
                Value = value;
                AsyncState = state;
            }

            public object AsyncState { get; }
            public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    /// <summary>A folder under the storage root; every path is relative to it.</summary>
    public sealed class StorageContainer : IDisposable
    {
        private readonly string root;

        internal StorageContainer(string displayName, string root)
        {
            DisplayName = displayName;
            this.root = root;
            Directory.CreateDirectory(root);
        }

        public string DisplayName { get; }

        private string Full(string path)
        {
            return Path.Combine(root, path);
        }

        public void CreateDirectory(string directory)
        {
            Directory.CreateDirectory(Full(directory));
        }

        public bool DirectoryExists(string directory)
        {
            return Directory.Exists(Full(directory));
        }

        public bool FileExists(string file)
        {
            return File.Exists(Full(file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Full(file), mode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Full(file));
        }

        /// <summary>The folder's files, as container-relative paths that DeleteFile accepts.</summary>
        public string[] GetFileNames(string directory)
        {
            string[] files = Directory.GetFiles(Full(directory));
            for (int i = 0; i < files.Length; i++)
                files[i] = Path.GetRelativePath(root, files[i]);
            return files;
        }

        public void DeleteFile(string file)
        {
            File.Delete(Full(file));
        }

        /// <summary>Files are closed by their streams; there is nothing more to release.</summary>
        public void Dispose()
        {
        }
    }
}
