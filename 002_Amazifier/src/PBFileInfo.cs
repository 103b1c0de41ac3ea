/*
 * Read-only record of a file's name, version, checksum and path. All four values are set once by
 * the internal constructor and are never changed afterwards. The class only stores these strings
 * as given and does not compute or check any of them.
 */
using System.Security.Cryptography;

namespace Amazifier
{
    class PBFileInfo
    {
        private string s_Name;
        private string s_Version;
        private string s_CheckSum;
        private string s_Path;

        public string FileName
        {
            get
            {
                return s_Name;
            }
        }

        public string FileVersion
        {
            get
            {
                return s_Version;
            }
        }

        public string CheckSum
        {
            get
            {
                return s_CheckSum;
            }
        }

        public string FilePath
        {
            get
            {
                return s_Path;
            }
        }

        internal PBFileInfo(string name, string ver, string chkSum, string path)
        {
            s_Name = name;
            s_Version = ver;
            s_CheckSum = chkSum;
            s_Path = path;
        }
    }
}
