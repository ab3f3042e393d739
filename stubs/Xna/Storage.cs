// Stand-in for XNA's Microsoft.Xna.Framework.Storage, which MonoGame does not have. The selector
// gives a device on this machine's disk, the user's local application data folder, or no device
// when that folder cannot be made; a container is a folder named after it there, so saves outlive
// the game. The asynchronous calls complete at once.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string root;

        StorageDevice(string root)
        {
            this.root = root;
        }

        public bool IsConnected
        {
            // Fixed at true in this stub, unlike XNA, whose device reports false once its storage
            // is disconnected.
            get { return true; }
        }

        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            StorageDevice device = null;
            try
            {
                string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
                Directory.CreateDirectory(root);
                device = new StorageDevice(root);
            }
            catch (Exception) { }
            return new CompletedResult(device, callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(root, displayName);
            Directory.CreateDirectory(folder);
            return new CompletedResult(new StorageContainer(folder), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedResult)result).Value;
        }

        sealed class CompletedResult : IAsyncResult
        {
            public CompletedResult(object value, AsyncCallback callback, object state)
            {
                Value = value;
                AsyncState = state;
                AsyncWaitHandle = new ManualResetEvent(true);
                if (callback != null)
                    callback(this);
            }

            public object Value { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get; private set; }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
        }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public void DeleteFile(string file)
        {
            File.Delete(Path.Combine(folder, file));
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode fileMode)
        {
            return File.Open(Path.Combine(folder, file), fileMode);
        }

        /// <summary>
        /// Empty in this stub, since files go straight to disk; XNA commits a container's changes
        /// to the device only when the container is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
