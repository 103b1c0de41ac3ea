using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Markup;
using WelnoTix.AssetManager;
using WelnoTix.Base;

namespace Amazifier.Controls
{
    /// <summary>
    /// Interaction logic for HelpDisplayCtrl.xaml
    /// </summary>
    public partial class HelpDisplayCtrl : UserControl
    {
        private HelpPanel m_HlpPnl;
        private string s_CurrentTopicID = "";
        public HelpDisplayCtrl()
        {
            InitializeComponent();
        }
        public void SetHelpTopic(string topicID)
        {
            if (s_CurrentTopicID == topicID)
                return;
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
                hp.ActionComplete -= hlpp_ActionComplete;
                if (hp.HelpXaml != null)
                    this.Dispatcher.Invoke(new Action(DisplayHelp));
            }
        }

        private void DisplayHelp()
        {
            try
            {
                if (m_HlpPnl == null)
                    return;
                FrameworkElement xaml = null;
                using (FileStream fs = File.OpenRead(m_HlpPnl.HelpXaml))
                {
                    ParserContext sc = new ParserContext();
                    sc.BaseUri = new Uri(Path.GetDirectoryName(m_HlpPnl.HelpXaml) + "/");
                    xaml = XamlReader.Load(fs, sc) as FrameworkElement;
                }
                if (xaml != null)
                {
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
