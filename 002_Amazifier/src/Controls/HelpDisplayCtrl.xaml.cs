/*
 * Shows one help topic inside the control's Container by resolving a topic ID to a HelpPanel
 * asset, downloading the asset when its file is absent, and loading that panel's XAML file at
 * runtime. SetHelpTopic chooses the panel and either displays it at once or subscribes
 * hlpp_ActionComplete, which moves DisplayHelp onto the UI thread once the download completes.
 * DisplayHelp passes the file through IsSafeHelpXaml before parsing it, then copies labelled
 * values from the parsed tree onto the panel and sets the button visibility from them. m_HlpPnl is
 * the state shared by these steps, and the More Help button reads it too.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Markup;
using System.Xml;
using WelnoTix.AssetManager;
using WelnoTix.Base;

namespace Amazifier.Controls
{
    /// <summary>
    /// Interaction logic for HelpDisplayCtrl.xaml
    /// </summary>
    public partial class HelpDisplayCtrl : UserControl
    {
        /// <summary>
        /// Panel picked by the latest SetHelpTopic call; a download callback displays whichever
        /// panel is held here when it runs, not necessarily the one that finished.
        /// </summary>
        private HelpPanel m_HlpPnl;
        /// <summary>
        /// Set only after a topic's XAML has been shown, so asking again for a topic that is still
        /// downloading is not stopped by the guard in SetHelpTopic.
        /// </summary>
        private string s_CurrentTopicID = "";
        private const string PresentationNs = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Reads the stream as plain XML and returns false at the first node outside an allow-list:
        /// elements must be in the presentation namespace (not names starting with
        /// ObjectDataProvider) or be the XAML-namespace Null, Type, Static or Array; attributes
        /// must be unqualified, presentation or xml: ones, or the XAML-namespace Name, Key, Uid or
        /// Shared. A DTD makes the reader throw rather than return false.
        /// </summary>
        private static bool IsSafeHelpXaml(Stream s)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            using (XmlReader r = XmlReader.Create(s, settings))
            {
                while (r.Read())
                {
                    if (r.NodeType != XmlNodeType.Element)
                        continue;
                    if (r.NamespaceURI == XamlNs)
                    {
                        if (r.LocalName != "Null" && r.LocalName != "Type" && r.LocalName != "Static" && r.LocalName != "Array")
                            return false;
                    }
                    else if (r.NamespaceURI != PresentationNs || r.LocalName.StartsWith("ObjectDataProvider"))
                        return false;
                    while (r.MoveToNextAttribute())
                    {
                        // A default namespace declaration has the name "xmlns" and no prefix,
                        // hence both tests; any declaration must point at one of the two allowed
                        // namespaces.
                        if (r.Prefix == "xmlns" || r.Name == "xmlns")
                        {
                            if (r.Value != PresentationNs && r.Value != XamlNs)
                                return false;
                        }
                        else if (r.NamespaceURI == XamlNs)
                        {
                            if (r.LocalName != "Name" && r.LocalName != "Key" && r.LocalName != "Uid" && r.LocalName != "Shared")
                                return false;
                        }
                        else if (r.NamespaceURI.Length != 0 && r.NamespaceURI != PresentationNs && r.NamespaceURI != "http://www.w3.org/XML/1998/namespace")
                            return false;
                    }
                }
            }
            return true;
        }
        public HelpDisplayCtrl()
        {
            InitializeComponent();
        }
        public void SetHelpTopic(string topicID)
        {
            if (s_CurrentTopicID == topicID)
                return;
            // Usage is counted under the requested ID even when the fallback panel is the one
            // shown.
            WelnoTixConfig.Instance.IncrementFeatureUsageCount(topicID);
            m_HlpPnl = null;
            try
            {
                if (AssetManager.Instance.HelpPanels.ContainsKey(topicID))
                    m_HlpPnl = AssetManager.Instance.HelpPanels[topicID] as HelpPanel;
            }
            catch { }
            if (m_HlpPnl == null)
                try
                {
                m_HlpPnl = AssetManager.Instance.HelpPanels["0.0.0.0"] as HelpPanel;
                }
                catch { }
            if (m_HlpPnl == null)
                return;

            if (m_HlpPnl.HelpXaml == null)
            {
                if (!File.Exists(m_HlpPnl.AssetFilePath))
                {
                    // The handler is attached before DownloadAsset runs, so it is already in place
                    // when the download reports completion.
                    m_HlpPnl.ActionComplete += hlpp_ActionComplete;
                    m_HlpPnl.DownloadAsset(false);
                }
            }
            else
                DisplayHelp();
        }

        void hlpp_ActionComplete(IActivityReporter obj)
        {
            HelpPanel hp = obj as HelpPanel;
            if (hp != null)
            {
                // Unsubscribing stops a reused panel from firing this handler on later downloads;
                // Invoke is needed because completion may be raised off the UI thread.
                hp.ActionComplete -= hlpp_ActionComplete;
                if (hp.HelpXaml != null)
                    this.Dispatcher.Invoke(new Action(DisplayHelp));
            }
        }

        private void DisplayHelp()
        {
            // Any failure, such as a missing file or malformed XML, is swallowed and leaves the
            // previous content and topic ID in place.
            try
            {
                if (m_HlpPnl == null)
                    return;
                FrameworkElement xaml = null;
                using (FileStream fs = File.OpenRead(m_HlpPnl.HelpXaml))
                {
                    if (!IsSafeHelpXaml(fs))
                        return;
                    // The stream is rewound because the check has already read it to the end;
                    // nothing is parsed if the check fails.
                    fs.Position = 0;
                    ParserContext sc = new ParserContext();
                    // The base URI is the file's directory, so relative references inside the XAML
                    // resolve next to the help file.
                    sc.BaseUri = new Uri(Path.GetDirectoryName(m_HlpPnl.HelpXaml) + "/");
                    xaml = XamlReader.Load(fs, sc) as FrameworkElement;
                }
                if (xaml != null)
                {
                    // Labels with these names carry metadata rather than visible help; a missing
                    // label resets the value to empty instead of keeping the previous topic's
                    // value.
                    Label l = xaml.FindName("FurtherHelpURL") as Label;
                    if (l != null)
                        m_HlpPnl.FurtherHelpURL = l.Content as string;
                    else
                        m_HlpPnl.FurtherHelpURL = "";
                    l = xaml.FindName("VoiceSSML") as Label;
                    if (l != null)
                        m_HlpPnl.VoiceSSML = l.Content as string;
                    else
                        m_HlpPnl.VoiceSSML = "";
                    l = xaml.FindName("VoiceText") as Label;
                    if (l != null)
                        m_HlpPnl.VoiceText = l.Content as string;
                    else
                        m_HlpPnl.VoiceText = "";

                    Container.Child = xaml;
                    s_CurrentTopicID = m_HlpPnl.HelpTopicID;

                    if (WelnoTixConfig.Instance.GetFeatureHelpReadState(m_HlpPnl.HelpTopicID) == false)
                        WelnoTixConfig.Instance.SetFeatureHelpReadState(m_HlpPnl.HelpTopicID);
                    
                    if (!string.IsNullOrEmpty(m_HlpPnl.VoiceSSML) || !string.IsNullOrEmpty(m_HlpPnl.VoiceText))
                        BtnReplay.Visibility = Visibility.Visible;
                    else
                        BtnReplay.Visibility = Visibility.Collapsed;

                    if (!string.IsNullOrEmpty(m_HlpPnl.FurtherHelpURL) && m_HlpPnl.FurtherHelpURL.ToLowerInvariant().StartsWith("http://"))
                        BtnMoreHelp.Visibility = Visibility.Visible;
                    else
                        BtnMoreHelp.Visibility = Visibility.Collapsed;
                }
            }
            catch { }
        }

        private void BtnMoreHelp_Click(object sender, RoutedEventArgs e)
        {
            if (m_HlpPnl == null)
                return;

            // The address opened is built from HelpTopicID, not from the FurtherHelpURL read out
            // of the XAML; launch failures are ignored.
            string url = "http://dyn.helpdesk.example/gethelp.aspx?topicid=" + m_HlpPnl.HelpTopicID;
            try
            {
                System.Diagnostics.Process.Start(Uri.EscapeUriString(url));
            }
            catch { }
        }

        private void BtnReplay_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
