/*
 * Adds and removes per-user Explorer context-menu verbs for image, video and folder classes by
 * writing under HKEY_CURRENT_USER\Software\Classes. RegisterContextMenuItems walks each class path
 * and writes two things per verb: a command key whose default value launches this assembly with a
 * switch and the selected path, and an Icon value on the verb key. UnregisterContextMenuItems
 * deletes those same verb subtrees by name, so the verb names used in both halves must match
 * exactly. Both public methods turn any exception into a false result and leave in place whatever
 * was already written or deleted.
 */
using System.Reflection;
using Microsoft.Win32;

namespace WelnoTix.Base
{
    public class ShellExt
    {
        #region Fields

        /// <summary>
        /// Commands run this assembly's file path, quoted, followed by a switch and the quoted
        /// path of the selected item.
        /// </summary>
        string s_ApplicationPath = System.Reflection.Assembly.GetExecutingAssembly().Location;

        /// <summary>
        /// Absolute path stored as the Icon value on every verb key written below.
        /// </summary>
        string s_IconPath = "C:\\Users\\jdoe\\Documents\\Visual Studio 2008\\Projects\\WelnoTix\\WelnoTix\\WelnoTix.ico";

        /// <summary>
        /// Each path is a class's shell key under the current user's Software\Classes, with menu
        /// verbs as subkeys beneath it. Writing under HKEY_CURRENT_USER affects only the current
        /// user, and the shell merges it with the machine-wide classes.
        /// </summary>
        string s_JPGRegistryPath = @"Software\Classes\jpegfile\shell";
        string s_PNGRegistryPath = @"Software\Classes\pngfile\shell";
        string s_TIFRegistryPath = @"Software\Classes\TIFImage.Document\shell";
        /// <summary>
        /// Video class keys; each receives the four video verbs written by
        /// CreateContextMenuItemForVideos.
        /// </summary>
        string s_AVIRegistryPath = @"Software\Classes\WMP11.AssocFile.AVI\shell";
        string s_WMVRegistryPath = @"Software\Classes\WMP11.AssocFile.WMV\shell";
        string s_MOVRegistryPath = @"Software\Classes\WMP11.AssocFile.MOV\shell";
        string s_3GPRegistryPath = @"Software\Classes\WMP11.AssocFile.3GP\shell";
        string s_MP4RegistryPath = @"Software\Classes\WMP11.AssocFile.MP4\shell";
        string s_MPEGRegistryPath = @"Software\Classes\WMP11.AssocFile.MPEG\shell";
        string s_DixvRegistryPath = @"Software\Classes\WMP11.AssocFile.divx\shell";
        string s_MKVRegistryPath = @"Software\Classes\WMP11.AssocFile.MKV\shell";
        string s_OGGRegistryPath = @"Software\Classes\WMP11.AssocFile.ogg\shell";
        string s_FLVegistryPath = @"Software\Classes\WMP11.AssocFile.flv\shell";
        /// <summary>
        /// The Folder class shell key; a verb here appears on folders rather than on files.
        /// </summary>
        string s_FolderRegistryPath = @"Software\Classes\Folder\shell";

        #endregion


        /// <summary>
        /// Writes verbs for three image classes, then ten video classes, then folders, in sequence.
        /// An exception at any step returns false and leaves the earlier classes registered.
        /// </summary>
        public bool RegisterContextMenuItems()
        {
            try
            {
                CreateContextMenuItemForImages(s_JPGRegistryPath);
                CreateContextMenuItemForImages(s_PNGRegistryPath);
                CreateContextMenuItemForImages(s_TIFRegistryPath);
                CreateContextMenuItemForVideos(s_AVIRegistryPath);
                CreateContextMenuItemForVideos(s_WMVRegistryPath);
                CreateContextMenuItemForVideos(s_MOVRegistryPath);
                CreateContextMenuItemForVideos(s_3GPRegistryPath);
                CreateContextMenuItemForVideos(s_MP4RegistryPath);
                CreateContextMenuItemForVideos(s_MPEGRegistryPath);
                CreateContextMenuItemForVideos(s_DixvRegistryPath);
                CreateContextMenuItemForVideos(s_MKVRegistryPath);
                CreateContextMenuItemForVideos(s_OGGRegistryPath);
                CreateContextMenuItemForVideos(s_FLVegistryPath);
                CreateContextItemFolder();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes each verb by the exact name the create methods use. A missing class or verb is
        /// skipped inside ClearContextMenuItems, while any exception returns false and keeps the
        /// deletions already made.
        /// </summary>
        public bool UnregisterContextMenuItems()
        {
            try
            {
                ClearContextMenuItems(s_JPGRegistryPath, "View in WelnoTix");
                ClearContextMenuItems(s_JPGRegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_JPGRegistryPath, "Print with WelnoTix");
                ClearContextMenuItems(s_JPGRegistryPath, "Share with WelnoTix");
                ClearContextMenuItems(s_PNGRegistryPath, "View in WelnoTix");
                ClearContextMenuItems(s_PNGRegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_PNGRegistryPath, "Print with WelnoTix");
                ClearContextMenuItems(s_PNGRegistryPath, "Share with WelnoTix");
                ClearContextMenuItems(s_TIFRegistryPath, "View in WelnoTix");
                ClearContextMenuItems(s_TIFRegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_TIFRegistryPath, "Print with WelnoTix");
                ClearContextMenuItems(s_TIFRegistryPath, "Share with WelnoTix");

                // Videos
                ClearContextMenuItems(s_AVIRegistryPath, "Play in WelnoTix");
                ClearContextMenuItems(s_AVIRegistryPath, "Add to WelnoTix Now Playing");
                ClearContextMenuItems(s_AVIRegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_AVIRegistryPath, "Share with WelnoTix");
                ClearContextMenuItems(s_WMVRegistryPath, "Play in WelnoTix");
                ClearContextMenuItems(s_WMVRegistryPath, "Add to WelnoTix Now Playing");
                ClearContextMenuItems(s_WMVRegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_WMVRegistryPath, "Share with WelnoTix");
                ClearContextMenuItems(s_MOVRegistryPath, "Play in WelnoTix");
                ClearContextMenuItems(s_MOVRegistryPath, "Add to WelnoTix Now Playing");
                ClearContextMenuItems(s_MOVRegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_MOVRegistryPath, "Share with WelnoTix");
                ClearContextMenuItems(s_3GPRegistryPath, "Play in WelnoTix");
                ClearContextMenuItems(s_3GPRegistryPath, "Add to WelnoTix Now Playing");
                ClearContextMenuItems(s_3GPRegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_3GPRegistryPath, "Share with WelnoTix");
                ClearContextMenuItems(s_MP4RegistryPath, "Play in WelnoTix");
                ClearContextMenuItems(s_MP4RegistryPath, "Add to WelnoTix Now Playing");
                ClearContextMenuItems(s_MP4RegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_MP4RegistryPath, "Share with WelnoTix");
                ClearContextMenuItems(s_MPEGRegistryPath, "Play in WelnoTix");
                ClearContextMenuItems(s_MPEGRegistryPath, "Add to WelnoTix Now Playing");
                ClearContextMenuItems(s_MPEGRegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_MPEGRegistryPath, "Share with WelnoTix");
                ClearContextMenuItems(s_DixvRegistryPath, "Play in WelnoTix");
                ClearContextMenuItems(s_DixvRegistryPath, "Add to WelnoTix Now Playing");
                ClearContextMenuItems(s_DixvRegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_DixvRegistryPath, "Share with WelnoTix");
                ClearContextMenuItems(s_MKVRegistryPath, "Play in WelnoTix");
                ClearContextMenuItems(s_MKVRegistryPath, "Add to WelnoTix Now Playing");
                ClearContextMenuItems(s_MKVRegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_MKVRegistryPath, "Share with WelnoTix");
                ClearContextMenuItems(s_OGGRegistryPath, "Play in WelnoTix");
                ClearContextMenuItems(s_OGGRegistryPath, "Add to WelnoTix Now Playing");
                ClearContextMenuItems(s_OGGRegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_OGGRegistryPath, "Share with WelnoTix");
                ClearContextMenuItems(s_FLVegistryPath, "Play in WelnoTix");
                ClearContextMenuItems(s_FLVegistryPath, "Add to WelnoTix Now Playing");
                ClearContextMenuItems(s_FLVegistryPath, "Edit with WelnoTix");
                ClearContextMenuItems(s_FLVegistryPath, "Share with WelnoTix");

                // Folders
                ClearContextMenuItems(s_FolderRegistryPath, "Add To WelnoTix");
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the class's shell key writable, checks that the verb subkey exists, and only then
        /// deletes it together with its command subkey. DeleteSubKeyTree with just a name throws
        /// when the key is absent, so without the check, unregistering twice or before registering
        /// would make UnregisterContextMenuItems return false.
        /// </summary>
        private void ClearContextMenuItems(string s_RegistryPath, string s_SubKey)
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(s_RegistryPath, true);

            if (regKey != null)
            {
                RegistryKey regSubKey = regKey.OpenSubKey(s_SubKey);

                if (regSubKey != null)
                    regKey.DeleteSubKeyTree(s_SubKey);
            }
        }

        /// <summary>
        /// Ensures four verbs under an image class. Each verb gets a command key whose default
        /// value runs this assembly with its switch (-view, -edit, -print or -share) and the quoted
        /// file path, plus an Icon value on the verb key.
        /// </summary>
        private void CreateContextMenuItemForImages(string s_RegistryPath)
        {
            // Opened writable but used only to test whether the shell key exists; it is closed
            // right after.
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(s_RegistryPath, true);
            RegistryKey subKey1 = null;

            // Verb subkeys are pre-created only when the shell key itself is missing. The command
            // keys below are created if absent, so the verbs are written either way.
            if (regKey == null)
            {
                // CreateSubKey returns a writable key, which is needed to create the verb subkeys
                // beneath it.
                subKey1 = Registry.CurrentUser.CreateSubKey(s_RegistryPath);
                subKey1.CreateSubKey("View in WelnoTix\\command");
                subKey1.CreateSubKey("Edit with WelnoTix\\command");
                subKey1.CreateSubKey("Print with WelnoTix\\command");
                subKey1.CreateSubKey("Share with WelnoTix\\command");
                subKey1.Close();
            }
            else
                regKey.Close();

            // CreateSubKey opens or creates the whole path, including the verb key, so the
            // OpenSubKey on the verb key right after it finds a key; swapping the two steps would
            // give null there. The empty value name sets the key's default value. The shell runs
            // that command with %1 replaced by the selected file, e.g. "<app path>" -view
            // "C:\pics\a b.jpg", and the quotes keep paths with spaces as one argument.
            RegistryKey viewCmdKey = Registry.CurrentUser.CreateSubKey(s_RegistryPath + "\\View in WelnoTix\\command");
            viewCmdKey.SetValue("", "\"" + s_ApplicationPath + "\" -view \"%1\"");
            viewCmdKey.Close();

            // The key must be opened writable for SetValue. The Icon value on the verb key sets
            // the picture shown beside that menu entry.
            RegistryKey viewIconKey = Registry.CurrentUser.OpenSubKey(s_RegistryPath + "\\View in WelnoTix", true);
            viewIconKey.SetValue("Icon", s_IconPath);
            viewIconKey.Close();

            RegistryKey editCmdKey = Registry.CurrentUser.CreateSubKey(s_RegistryPath + "\\Edit with WelnoTix\\command");
            editCmdKey.SetValue("", "\"" + s_ApplicationPath + "\" -edit \"%1\"");
            editCmdKey.Close();

            RegistryKey editIconKey = Registry.CurrentUser.OpenSubKey(s_RegistryPath + "\\Edit with WelnoTix", true);
            editIconKey.SetValue("Icon", s_IconPath);
            editIconKey.Close();

            RegistryKey printCmdKey = Registry.CurrentUser.CreateSubKey(s_RegistryPath + "\\Print with WelnoTix\\command");
            printCmdKey.SetValue("", "\"" + s_ApplicationPath + "\" -print \"%1\"");
            printCmdKey.Close();

            RegistryKey printIconKey = Registry.CurrentUser.OpenSubKey(s_RegistryPath + "\\Print with WelnoTix", true);
            printIconKey.SetValue("Icon", s_IconPath);
            printIconKey.Close();

            RegistryKey shareCmdKey = Registry.CurrentUser.CreateSubKey(s_RegistryPath + "\\Share with WelnoTix\\command");
            shareCmdKey.SetValue("", "\"" + s_ApplicationPath + "\" -share \"%1\"");
            shareCmdKey.Close();

            RegistryKey shareIconKey = Registry.CurrentUser.OpenSubKey(s_RegistryPath + "\\Share with WelnoTix", true);
            shareIconKey.SetValue("Icon", s_IconPath);
            shareIconKey.Close();
        }

        /// <summary>
        /// Same layout as the image method, but with video verbs using the -play, -add, -edit and
        /// -share switches.
        /// </summary>
        private void CreateContextMenuItemForVideos(string s_RegistryPath)
        {
            // Opened without write access because it only tests whether the key exists.
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(s_RegistryPath);
            RegistryKey subKey1 = null;

            if (regKey == null)
            {
                subKey1 = Registry.CurrentUser.CreateSubKey(s_RegistryPath);
                subKey1.CreateSubKey("Play in WelnoTix\\command");
                subKey1.CreateSubKey("Add to WelnoTix Now Playing\\command");
                subKey1.CreateSubKey("Edit with WelnoTix\\command");
                subKey1.CreateSubKey("Share with WelnoTix\\command");
                subKey1.Close();
            }
            else
                regKey.Close();

            // As with the image verbs, the command key is created before the verb key is opened,
            // so the later OpenSubKey does not return null.
            RegistryKey playCmdKey = Registry.CurrentUser.CreateSubKey(s_RegistryPath + "\\Play in WelnoTix\\command");
            playCmdKey.SetValue("", "\"" + s_ApplicationPath + "\" -play \"%1\"");
            playCmdKey.Close();

            RegistryKey playIconKey = Registry.CurrentUser.OpenSubKey(s_RegistryPath + "\\Play in WelnoTix", true);
            playIconKey.SetValue("Icon", s_IconPath);
            playIconKey.Close();

            // Uses -add, the same switch the folder verb writes, so both entries pass identical
            // arguments apart from the path.
            RegistryKey addNPCmdKey = Registry.CurrentUser.CreateSubKey(s_RegistryPath + "\\Add to WelnoTix Now Playing\\command");
            addNPCmdKey.SetValue("", "\"" + s_ApplicationPath + "\" -add \"%1\"");
            addNPCmdKey.Close();

            RegistryKey addnpIconKey = Registry.CurrentUser.OpenSubKey(s_RegistryPath + "\\Add to WelnoTix Now Playing", true);
            addnpIconKey.SetValue("Icon", s_IconPath);
            addnpIconKey.Close();

            RegistryKey editCmdKey = Registry.CurrentUser.CreateSubKey(s_RegistryPath + "\\Edit with WelnoTix\\command");
            editCmdKey.SetValue("", "\"" + s_ApplicationPath + "\" -edit \"%1\"");
            editCmdKey.Close();

            RegistryKey editIconKey = Registry.CurrentUser.OpenSubKey(s_RegistryPath + "\\Edit with WelnoTix", true);
            editIconKey.SetValue("Icon", s_IconPath);
            editIconKey.Close();

            RegistryKey shareCmdKey = Registry.CurrentUser.CreateSubKey(s_RegistryPath + "\\Share with WelnoTix\\command");
            shareCmdKey.SetValue("", "\"" + s_ApplicationPath + "\" -share \"%1\"");
            shareCmdKey.Close();

            RegistryKey shareIconKey = Registry.CurrentUser.OpenSubKey(s_RegistryPath + "\\Share with WelnoTix", true);
            shareIconKey.SetValue("Icon", s_IconPath);
            shareIconKey.Close();
        }

        /// <summary>
        /// Registers one folder verb that runs this assembly with -add and the quoted folder path,
        /// using the same create-then-open order as the file verbs.
        /// </summary>
        private void CreateContextItemFolder()
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(s_FolderRegistryPath);
            RegistryKey subKey1 = null;

            if (regKey == null)
            {
                subKey1 = Registry.CurrentUser.CreateSubKey(s_FolderRegistryPath);
                subKey1.CreateSubKey("Add To WelnoTix\\command");
                subKey1.Close();
            }
            else
                regKey.Close();

            // The verb name "Add To WelnoTix" must match the one UnregisterContextMenuItems
            // deletes for the folder class.
            RegistryKey addCmdKey = Registry.CurrentUser.CreateSubKey(s_FolderRegistryPath + "\\Add To WelnoTix\\command");
            addCmdKey.SetValue("", "\"" + s_ApplicationPath + "\" -add \"%1\"");
            addCmdKey.Close();

            RegistryKey addIconKey = Registry.CurrentUser.OpenSubKey(s_FolderRegistryPath + "\\Add To WelnoTix", true);
            addIconKey.SetValue("Icon", s_IconPath);
            addIconKey.Close();
        }
    }
}
