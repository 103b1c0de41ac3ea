using System;
using System.IO;
using WelnoTix.Base;

namespace WelnoTix.LocalFSService
{
    /// <summary>
    /// The "My Computer" service: its roots are the desktop, the user's documents and pictures
    /// and every ready drive. Opened photos are worked on in a copy under the cache folder, so
    /// the original file changes only when the photo is saved.
    /// </summary>
    public class LocalFSConnector : ServiceBase
    {
        private string s_LocalCopyRoot = "";

        public override string LocalCopyFullPath
        {
            get { return s_LocalCopyRoot; }
        }

        public LocalFSConnector()
        {
            s_Name = "My Computer";
            s_LocalCopyRoot = WelnoTixConfig.Instance.WorkingFolder + @"Cache\LocalFS\";

            if (!Directory.Exists(s_LocalCopyRoot))
                Directory.CreateDirectory(s_LocalCopyRoot);

            AddRoot("Desktop", Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            AddRoot("My Documents", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            AddRoot("My Pictures", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));

            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady)
                    AddRoot(drive.Name, drive.RootDirectory.FullName);
            }
        }

        /// <summary>
        /// Each root lists its subfolders at once, so the tree can show it as expandable.
        /// </summary>
        private void AddRoot(string name, string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return;

            LocalFSFolder folder = new LocalFSFolder(name, name, path, this);
            lst_ChildContainers.Add(folder);
            folder.RefreshChildContainers(true);
        }

        /// <summary>
        /// Accepts a plain path or a file:// URI; returns null when the file does not exist.
        /// </summary>
        public LocalFSPhoto GetLocalPhoto(string path)
        {
            if (path.StartsWith("file://"))
                path = new Uri(path).LocalPath;

            if (!File.Exists(path))
                return null;

            string dirPath = Path.GetDirectoryName(path);
            string dirName = Path.GetFileName(dirPath);
            LocalFSFolder folder = new LocalFSFolder(dirName, dirName, dirPath, this);

            return new LocalFSPhoto(Path.GetFileName(path), folder);
        }
    }
}
