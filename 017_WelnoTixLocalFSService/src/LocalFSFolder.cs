using System;
using System.IO;
using WelnoTix.Base;

namespace WelnoTix.LocalFSService
{
    /// <summary>
    /// A directory on disk. FullName is the directory path with a trailing separator, so the
    /// photos' full names are built by appending their file names.
    /// </summary>
    public class LocalFSFolder : ContainerBase
    {
        private static readonly string[] s_ImageExtensions = new string[] { ".jpg", ".jpeg", ".png", ".bmp", ".tif", ".tiff" };

        private string s_Path;

        public override string FullName
        {
            get { return s_Path; }
        }

        public LocalFSFolder(string name, string desc, string path, IContainer parent)
        {
            s_Name = name;
            s_Desc = desc;
            s_Path = path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
            m_Parent = parent;
        }

        public override void RefreshChildContainers(bool bForce)
        {
            lst_ChildContainers.Clear();

            try
            {
                foreach (string dir in Directory.GetDirectories(s_Path))
                {
                    if ((File.GetAttributes(dir) & (FileAttributes.Hidden | FileAttributes.System)) != 0)
                        continue;

                    string name = Path.GetFileName(dir);
                    lst_ChildContainers.Add(new LocalFSFolder(name, name, dir, this));
                }
            }
            catch (Exception ex)
            {
                // Folders the user may not read are left empty.
                WelnoTixConfig.Instance.LogError(ex);
            }
        }

        public override void RefreshChildren(bool bForce)
        {
            lst_Children.Clear();

            try
            {
                foreach (string file in Directory.GetFiles(s_Path))
                {
                    if (Array.IndexOf(s_ImageExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0)
                        lst_Children.Add(new LocalFSPhoto(Path.GetFileName(file), this));
                }
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);
            }
        }

        /// <summary>
        /// Null, with the error logged, where the folder can't be made: a name the file system
        /// refuses, or a folder the user may not write.
        /// </summary>
        public override IContainer AddContainer(string name)
        {
            try
            {
                Directory.CreateDirectory(s_Path + name);
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);
                return null;
            }

            LocalFSFolder folder = new LocalFSFolder(name, name, s_Path + name, this);
            lst_ChildContainers.Add(folder);
            return folder;
        }

        /// <summary>
        /// Only adds the entry; the file itself is written by the photo's SavePhoto.
        /// </summary>
        public override IPhoto AddPhoto(string fullPath, string name)
        {
            LocalFSPhoto photo = new LocalFSPhoto(name, this);

            foreach (IItem item in lst_Children)
            {
                if (item.Name.ToLowerInvariant() == name.ToLowerInvariant())
                    return photo;
            }

            lst_Children.Add(photo);
            return photo;
        }
    }
}
