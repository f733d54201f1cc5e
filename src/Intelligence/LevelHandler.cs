/*
 * Copies per-map saved object data between a working directory and numbered slot directories
 * inside a storage container. The constructor lists the map names once. The Perm methods then open
 * the container, wait on the asynchronous open so it completes before continuing, do their file
 * work and dispose the container at the end. Saving clears the slot and copies the working files
 * into it, and loading clears the working directory and copies the slot back. The two remaining
 * methods just empty one directory. Each map owns five files, <map>_G, _E, _Gen, _Term and _Npc,
 * all with the .tea extension.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using StarCross;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace Intelligence
{
    public class LevelHandler
    {
        /// <summary>
        /// Bare map names such as Lab for Data/Maps/Lab.txt. They decide which file sets the copy
        /// methods move.
        /// </summary>
        public string[] maps;

        public LevelHandler()
        {
            maps = Directory.GetFiles("Data/Maps/");

            for (int i = 0; i < maps.Length; i++)
            {
                // GetFiles returns the directory as given plus the file name. Removing ".txt" and
                // then "Data/Maps/" leaves the bare name, so Data/Maps/Lab.txt becomes Lab.
                maps[i] = maps[i].Replace(".txt", "");
                maps[i] = maps[i].Replace("Data/Maps/", "");
            }
        }

        public void PermSaveObjectData(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // BeginOpenContainer is asynchronous. Waiting on its handle before EndOpenContainer
            // blocks until the container is ready. The opened container is written back through
            // the ref parameter.
            IAsyncResult result = deviceManager.Device.BeginOpenContainer(Main.storagePath, null, null);
            result.AsyncWaitHandle.WaitOne();
            container = deviceManager.Device.EndOpenContainer(result);
            result.AsyncWaitHandle.Close();

            // For slot 2 the two paths end in MapData/ and MapData_2/ under the container's
            // display name.
            string workingDir = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
            string slotDir = Path.Combine(container.DisplayName, "Data/SavedGames/MapData_" + slot + "/");

            container.CreateDirectory(workingDir);
            container.CreateDirectory(slotDir);

            // The slot is emptied first, so files of maps that are not copied below do not survive
            // in it.
            string[] destFiles = container.GetFileNames(slotDir);

            foreach (string file in destFiles)
            {
                container.DeleteFile(file);
            }

            foreach (string map in maps)
            {
                // Only the _G file is tested. The other four are opened with OpenOrCreate, so a
                // missing one is created empty in the working directory and copied as an empty
                // file.
                if (container.FileExists(workingDir + map + "_G.tea"))
                {
                    Stream source = container.OpenFile(workingDir + map + "_G.tea", FileMode.OpenOrCreate);
                    Stream destination = container.CreateFile(slotDir + map + "_G.tea");
                    StreamReader sR = new StreamReader(source);
                    StreamWriter sW = new StreamWriter(destination);

                    // Copies line by line. WriteLine ends every line with a line break, including
                    // the last one.
                    while (!sR.EndOfStream)
                    {
                        sW.WriteLine(sR.ReadLine());
                    }

                    // Closing the writer flushes its buffer into the destination. The underlying
                    // streams are closed after their reader and writer.
                    sR.Close(); sW.Close();
                    source.Close(); destination.Close();

                    source = container.OpenFile(workingDir + map + "_E.tea", FileMode.OpenOrCreate);
                    destination = container.CreateFile(slotDir + map + "_E.tea");
                    sR = new StreamReader(source);
                    sW = new StreamWriter(destination);

                    while (!sR.EndOfStream)
                    {
                        sW.WriteLine(sR.ReadLine());
                    }

                    sR.Close(); sW.Close();
                    source.Close(); destination.Close();

                    source = container.OpenFile(workingDir + map + "_Gen.tea", FileMode.OpenOrCreate);
                    destination = container.CreateFile(slotDir + map + "_Gen.tea");
                    sR = new StreamReader(source);
                    sW = new StreamWriter(destination);

                    while (!sR.EndOfStream)
                    {
                        sW.WriteLine(sR.ReadLine());
                    }

                    sR.Close(); sW.Close();
                    source.Close(); destination.Close();

                    source = container.OpenFile(workingDir + map + "_Term.tea", FileMode.OpenOrCreate);
                    destination = container.CreateFile(slotDir + map + "_Term.tea");
                    sR = new StreamReader(source);
                    sW = new StreamWriter(destination);

                    while (!sR.EndOfStream)
                    {
                        sW.WriteLine(sR.ReadLine());
                    }

                    sR.Close(); sW.Close();
                    source.Close(); destination.Close();

                    source = container.OpenFile(workingDir + map + "_Npc.tea", FileMode.OpenOrCreate);
                    destination = container.CreateFile(slotDir + map + "_Npc.tea");
                    sR = new StreamReader(source);
                    sW = new StreamWriter(destination);

                    while (!sR.EndOfStream)
                    {
                        sW.WriteLine(sR.ReadLine());
                    }

                    sR.Close(); sW.Close();
                    source.Close(); destination.Close();
                }
            }
            // The container the ref parameter holds is disposed here, so the caller must not use
            // it afterwards.
            container.Dispose();
        }

        /// <summary>
        /// Works in the reverse direction of PermSaveObjectData. The working directory is cleared
        /// and refilled from the slot, so working data for maps that have no files in the slot is
        /// gone afterwards.
        /// </summary>
        public void PermLoadObjectData(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            IAsyncResult result = deviceManager.Device.BeginOpenContainer(Main.storagePath, null, null);
            result.AsyncWaitHandle.WaitOne();
            container = deviceManager.Device.EndOpenContainer(result);
            result.AsyncWaitHandle.Close();

            string workingDir = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
            string slotDir = Path.Combine(container.DisplayName, "Data/SavedGames/MapData_" + slot + "/");

            container.CreateDirectory(workingDir);
            container.CreateDirectory(slotDir);

            // Clears the working directory, not the slot, because it is the copy target here.
            string[] destFiles = container.GetFileNames(workingDir);

            foreach (string file in destFiles)
            {
                container.DeleteFile(file);
            }

            foreach (string map in maps)
            {
                // The companion files are opened with FileMode.Open, which throws if a file is
                // missing. A slot written by PermSaveObjectData holds all five files for each map
                // whose _G it copied.
                if (container.FileExists(slotDir + map + "_G.tea"))
                {
                    Stream source = container.OpenFile(slotDir + map + "_G.tea", FileMode.Open);
                    Stream destination = container.CreateFile(workingDir + map + "_G.tea");
                    StreamReader sR = new StreamReader(source);
                    StreamWriter sW = new StreamWriter(destination);

                    while (!sR.EndOfStream)
                    {
                        sW.WriteLine(sR.ReadLine());
                    }

                    sR.Close(); sW.Close();
                    source.Close(); destination.Close();

                    source = container.OpenFile(slotDir + map + "_E.tea", FileMode.Open);
                    destination = container.CreateFile(workingDir + map + "_E.tea");
                    sR = new StreamReader(source);
                    sW = new StreamWriter(destination);

                    while (!sR.EndOfStream)
                    {
                        sW.WriteLine(sR.ReadLine());
                    }

                    sR.Close(); sW.Close();
                    source.Close(); destination.Close();

                    source = container.OpenFile(slotDir + map + "_Gen.tea", FileMode.Open);
                    destination = container.CreateFile(workingDir + map + "_Gen.tea");
                    sR = new StreamReader(source);
                    sW = new StreamWriter(destination);

                    while (!sR.EndOfStream)
                    {
                        sW.WriteLine(sR.ReadLine());
                    }

                    sR.Close(); sW.Close();
                    source.Close(); destination.Close();

                    source = container.OpenFile(slotDir + map + "_Term.tea", FileMode.Open);
                    destination = container.CreateFile(workingDir + map + "_Term.tea");
                    sR = new StreamReader(source);
                    sW = new StreamWriter(destination);

                    while (!sR.EndOfStream)
                    {
                        sW.WriteLine(sR.ReadLine());
                    }

                    sR.Close(); sW.Close();
                    source.Close(); destination.Close();

                    source = container.OpenFile(slotDir + map + "_Npc.tea", FileMode.Open);
                    destination = container.CreateFile(workingDir + map + "_Npc.tea");
                    sR = new StreamReader(source);
                    sW = new StreamWriter(destination);

                    while (!sR.EndOfStream)
                    {
                        sW.WriteLine(sR.ReadLine());
                    }

                    sR.Close(); sW.Close();
                    source.Close(); destination.Close();
                }
            }
            container.Dispose();
        }

        /// <summary>
        /// Empties the working directory, creating it if it is absent. Any exception goes to the
        /// catch, which disposes the container and returns normally.
        /// </summary>
        public void PermEmptyObjectData(StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                IAsyncResult result = deviceManager.Device.BeginOpenContainer(Main.storagePath, null, null);
                result.AsyncWaitHandle.WaitOne();
                container = deviceManager.Device.EndOpenContainer(result);
                result.AsyncWaitHandle.Close();

                string dir = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");

                // GetFileNames is only called on an existing directory. CreateDirectory afterwards
                // leaves an empty directory in either case.
                if (container.DirectoryExists(dir))
                {
                    string[] destFiles = container.GetFileNames(dir);

                    foreach (string file in destFiles)
                    {
                        container.DeleteFile(file);
                    }
                }
                container.CreateDirectory(dir);
                container.Dispose();
            }
            catch
            {
                container.Dispose();
            }
        }

        /// <summary>
        /// Does the same as PermEmptyObjectData, but for the MapData_&lt;slot&gt; directory of one
        /// slot, for example MapData_3/ for slot 3.
        /// </summary>
        public void PermClearObjectData(int slot, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            try
            {
                IAsyncResult result = deviceManager.Device.BeginOpenContainer(Main.storagePath, null, null);
                result.AsyncWaitHandle.WaitOne();
                container = deviceManager.Device.EndOpenContainer(result);
                result.AsyncWaitHandle.Close();

                string dir = Path.Combine(container.DisplayName, "Data/SavedGames/MapData_" + slot + "/");

                if (container.DirectoryExists(dir))
                {
                    string[] destFiles = container.GetFileNames(dir);

                    foreach (string file in destFiles)
                    {
                        container.DeleteFile(file);
                    }
                }
                container.CreateDirectory(dir);
                container.Dispose();
            }
            catch
            {
                container.Dispose();
            }
        }
    }
}
