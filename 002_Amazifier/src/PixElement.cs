/*
 * Base control for items placed on a photo editor. It keeps identifying and layering metadata in
 * plain settable properties and finds its hosting editor through the visual tree, so that
 * subclasses can report user actions to that host.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Resources;
using WelnoTix.UIControls;

namespace Amazifier
{
    public class PixElement : UserControl 
    {
        private string s_ElementID = null;
        private string s_AssetID = null;
        private string s_GroupName = null;
        private int i_ZOrder = -1;
        private bool b_IsPremium = false;

        /// <summary>
        /// Resolved on every access by walking up to the nearest PhotoEditorCtrl; the as cast gives
        /// null when that control does not implement IPixElementHost.
        /// </summary>
        protected IPixElementHost Host
        {
            get { return UIUtils.FindParentOfType<PhotoEditorCtrl>(this) as IPixElementHost; }
        }

        public string ElementID
        {
            get { return s_ElementID; }
            set { s_ElementID = value; }
        }

        public string AssetID
        {
            get { return s_AssetID; }
            set { s_AssetID = value; }
        }

        public string AssetGroup
        {
            get { return s_GroupName; }
            set { s_GroupName = value; }
        }

        public int ZOrder
        {
            get { return i_ZOrder; }
            set { i_ZOrder = value; }
        }

        public bool IsPremium
        {
            get { return b_IsPremium; }
            set { b_IsPremium = value; }
        }


    }
}
