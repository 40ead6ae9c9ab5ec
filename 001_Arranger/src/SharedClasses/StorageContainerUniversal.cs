/*
 * Wraps the application's isolated user store behind file calls that take a roaming flag; paths go
 * straight to the store, and only non-roaming access works, as roaming throws
 * NotImplementedException.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Storage;
using System.IO.IsolatedStorage;

namespace SharedClasses
{
    public class StorageContainerUniversal
    {
        IsolatedStorageFile sc;

        public string ContentPath = "";

        /// <summary>
        /// Constructor.
        /// </summary>
        public StorageContainerUniversal(string savePath)
        {
            sc = IsolatedStorageFile.GetUserStoreForApplication();
            // Null becomes empty, so ContentPath starts out non-null.
            if (savePath == null)
                savePath = "";
            ContentPath = savePath;
        }

        public bool FileExists(string filePath, bool roaming)
        {
            if (roaming == true)
                throw new NotImplementedException();

            return sc.FileExists(filePath);
        }

        public Stream OpenFile(string filePath, FileMode fileMode)
        {
            // The mode decides whether a missing file is created or an error is raised; there is
            // no roaming check here.
            return sc.OpenFile(filePath, fileMode);
        }

        public Stream CreateFile(string filePath, bool roaming)
        {
            if (roaming == true)
                throw new NotImplementedException();

            // Creates the file, or overwrites it if it already exists.
            return sc.CreateFile(filePath);
        }

        public void DeleteFile(string filePath, bool roaming)
        {
            if (roaming == true)
                throw new NotImplementedException();

            sc.DeleteFile(filePath);
        }

        public void CopyFile(string filePath, string fileCopyPath, bool overwrite, bool roaming)
        {
            if (roaming == true)
                throw new NotImplementedException("CopyFile - roaming copy not implemented");

            // With overwrite false, an existing destination makes the copy fail.
            sc.CopyFile(filePath, fileCopyPath, overwrite);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            // Call this last, since every method goes through sc.
            sc.Dispose();
        }
    }
}
