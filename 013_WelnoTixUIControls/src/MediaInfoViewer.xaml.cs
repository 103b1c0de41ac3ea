/*
 * Drives a photo information viewer whose five taskbar buttons (general info, keywords, camera
 * info, people, location) each reveal one grid inside the InfoDropDown area. Hovering a button
 * hides every panel and shows its own. Leaving it collapses that grid unless a click has pinned
 * it, and AllHidden then brings the pinned grid back. The b_Is*Clicked flags record which single
 * panel is pinned, and b_AnyButtonClicked keeps the dropdown open once anything has been pinned.
 * Add, remove and Enter-key handlers rebind the people, author and keyword list boxes to the
 * collections of the IPhoto held in DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WelnoTix.Base;


namespace WelnoTix.UIControls
{
    /// <summary>
    /// A user control to view and edit photo information.
    /// </summary>

    public partial class MediaInfoViewer : UserControl
    {

        /// <summary>
        /// All MediaInfo related boolean:
        /// To indicate what button is clicked.
        /// To indicate which dropdown info panel is displayed depending on clicked button
        /// 
        /// </summary>
        private bool b_IsGenInfoClicked;
        private bool b_IsTagsClicked;
        private bool b_IsCamInfoClicked;
        private bool b_IsPeopleClicked;
        private bool b_IsLocationClicked;
        /// <summary>
        /// Set to true by every click handler and never cleared in this class, so after the first
        /// click a mouse leave no longer collapses InfoDropDown.
        /// </summary>
        private bool b_AnyButtonClicked;
        private bool b_IsMouseMoving;

        

        /// <summary>
        /// Collapses the same six elements that HideAllPanels collapses, so nothing shows until a
        /// taskbar button is hovered.
        /// </summary>
        public MediaInfoViewer()
        {
            InitializeComponent();
            GeneralInfoGrid.Visibility = Visibility.Collapsed;
            LocationGrid.Visibility = Visibility.Collapsed;
            PeopleGrid.Visibility = Visibility.Collapsed;
            CameraInfoGrid.Visibility = Visibility.Collapsed;
            TagsGrid.Visibility = Visibility.Collapsed;
            InfoDropDown.Visibility = Visibility.Collapsed;
            
            // -1 means no person is selected when the viewer opens.
            ListBox_People.SelectedIndex = -1;
        }


        #region taskbar buttons


        #region Taskbar General Info buttons

        /// <summary>
        /// Clears the placeholder when the box gains focus and switches to normal font; only text
        /// exactly equal to the placeholder is cleared, so real user text is kept.
        /// </summary>
        private void KeyWordTextBox_GotKeyboardFocus(object sender, System.EventArgs e)
        {
            if (NewKeyWordTextBox.Text == "enter new keyword...")
            {
                NewKeyWordTextBox.Text = "";
                NewKeyWordTextBox.FontStyle = System.Windows.FontStyles.Normal;
            }
        }

        /// <summary>
        /// Restores the italic placeholder only when the box is left empty.
        /// </summary>
        private void KeyWordTextBox_LostKeyboardFocus(object sender, System.EventArgs e)
        {
            if (NewKeyWordTextBox.Text == "")
            {
                NewKeyWordTextBox.Text = "enter new keyword...";
                NewKeyWordTextBox.FontStyle = System.Windows.FontStyles.Italic;
            }
        }



        void TextBox_KeyDown(object sender, KeyEventArgs e)
        {

        }
             
     

        

        /// <summary>
        /// Rebinds ListBox_People to the People collection of the IPhoto in DataContext; no text
        /// box is read here. DataContext is expected to hold an IPhoto.
        /// </summary>
        private void btn_AddPerson_Click(object sender, RoutedEventArgs e)
        {
            IPhoto p = this.DataContext as IPhoto;

            ListBox_People.ItemsSource = p.People;
        
        }

      

       

        



        #region Taskbar button actions

        /// <summary>
        /// Each MouseEnter handler clears every panel first so two grids never show together, then
        /// opens the dropdown with this button's grid, even while another panel is pinned.
        /// </summary>
        private void BtnGenInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            HideAllPanels();
            InfoDropDown.Visibility = Visibility.Visible;
            GeneralInfoGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The order matters: collapse this grid unless it is pinned, collapse the dropdown unless
        /// something is pinned, then let AllHidden re-show the pinned grid that MouseEnter hid.
        /// Example: with People pinned, entering and leaving this button collapses General Info,
        /// keeps the dropdown and shows People again.
        /// </summary>
        private void BtnGenInfo_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!b_IsGenInfoClicked)
            {
                GeneralInfoGrid.Visibility = Visibility.Collapsed;
            }
            if (!b_AnyButtonClicked)
            {
                InfoDropDown.Visibility = Visibility.Collapsed;
            }

            AllHidden();
            
        }

        private void BtnKeywords_MouseEnter(object sender, MouseEventArgs e)
        {
            HideAllPanels();
            InfoDropDown.Visibility = Visibility.Visible;
            TagsGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// TagsGrid stays only when Keywords is the pinned button; otherwise the pinned panel
        /// returns through AllHidden.
        /// </summary>
        private void BtnKeywords_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!b_IsTagsClicked)
            {
                TagsGrid.Visibility = Visibility.Collapsed;
            }
            if (!b_AnyButtonClicked)
            {
                InfoDropDown.Visibility = Visibility.Collapsed;
            }

            AllHidden();
            
        }

        private void BtnCamInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            HideAllPanels();
            InfoDropDown.Visibility = Visibility.Visible;
            CameraInfoGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same leave sequence as the other buttons, keyed on b_IsCamInfoClicked.
        /// </summary>
        private void BtnCamInfo_MouseLeave(object sender, MouseEventArgs e)
        {

            if (!b_IsCamInfoClicked)
            {
                CameraInfoGrid.Visibility = Visibility.Collapsed;
            }
            if (!b_AnyButtonClicked)
            {
                InfoDropDown.Visibility = Visibility.Collapsed;
            }

            AllHidden();
            
        }

        private void BtnPeople_MouseEnter(object sender, MouseEventArgs e)
        {
            HideAllPanels();
            InfoDropDown.Visibility = Visibility.Visible;
            PeopleGrid.Visibility = Visibility.Visible;
        }


        private void BtnPeople_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!b_IsPeopleClicked)
            {
                PeopleGrid.Visibility = Visibility.Collapsed;
            }
            if (!b_AnyButtonClicked)
            {
                InfoDropDown.Visibility = Visibility.Collapsed;
            }
            AllHidden();
        }

        private void BtnLocation_MouseEnter(object sender, MouseEventArgs e)
        {
            HideAllPanels();
            InfoDropDown.Visibility = Visibility.Visible;
            LocationGrid.Visibility = Visibility.Visible;
        }

        private void BtnLocation_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!b_IsLocationClicked)
            {
                LocationGrid.Visibility = Visibility.Collapsed;
            }
            if (!b_AnyButtonClicked)
            {
                InfoDropDown.Visibility = Visibility.Collapsed;
            }
            
            AllHidden();

        }

        /// <summary>
        /// Pins Location by setting its flag and clearing the other four, so AllHidden restores
        /// only this grid. Other grids are not collapsed here; on a mouse click, MouseEnter on this
        /// button has already run HideAllPanels.
        /// </summary>
        private void BtnLocation_Click(object sender, RoutedEventArgs e)
        {
            b_IsLocationClicked = true;
            b_AnyButtonClicked = true;
            b_IsGenInfoClicked = false;
            b_IsTagsClicked = false;
            b_IsCamInfoClicked = false;
            b_IsPeopleClicked = false;
            InfoDropDown.Visibility = Visibility.Visible;
            LocationGrid.Visibility = Visibility.Visible;
            
        }

        /// <summary>
        /// Same pinning as BtnLocation_Click, making People the one panel AllHidden restores.
        /// </summary>
        private void BtnPeople_Click(object sender, RoutedEventArgs e)
        {
            b_IsPeopleClicked = true;
            b_AnyButtonClicked = true;
            b_IsGenInfoClicked = false;
            b_IsTagsClicked = false;
            b_IsCamInfoClicked = false;
            b_IsLocationClicked = false;
            InfoDropDown.Visibility = Visibility.Visible;
            PeopleGrid.Visibility = Visibility.Visible;
            
        }

        private void BtnCamInfo_Click(object sender, RoutedEventArgs e)
        {
            b_IsCamInfoClicked = true;
            b_AnyButtonClicked = true;
            b_IsGenInfoClicked = false;
            b_IsTagsClicked = false;
            b_IsPeopleClicked = false;
            b_IsLocationClicked = false;
            InfoDropDown.Visibility = Visibility.Visible;
            CameraInfoGrid.Visibility = Visibility.Visible;
            
        }

        private void BtnKeywords_Click(object sender, RoutedEventArgs e)
        {
            b_IsTagsClicked = true;
            b_AnyButtonClicked = true;
            b_IsGenInfoClicked = false;
            b_IsCamInfoClicked = false;
            b_IsPeopleClicked = false;
            b_IsLocationClicked = false;
            InfoDropDown.Visibility = Visibility.Visible;
            TagsGrid.Visibility = Visibility.Visible;
            
        }

        /// <summary>
        /// Same pinning, making General Info the panel AllHidden restores.
        /// </summary>
        private void BtnGenInfo_Click(object sender, RoutedEventArgs e)
        {
            b_IsGenInfoClicked = true;
            b_AnyButtonClicked = true;
            b_IsTagsClicked = false;
            b_IsCamInfoClicked = false;
            b_IsPeopleClicked = false;
            b_IsLocationClicked = false;
            InfoDropDown.Visibility = Visibility.Visible;
            GeneralInfoGrid.Visibility = Visibility.Visible;
           
        }

        /// <summary>
        /// Hides every panel and the dropdown but leaves the pin flags set, so after the next hover
        /// the mouse leave brings the last pinned panel back and keeps the dropdown open.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            HideAllPanels();
        }

        /// <summary>
        /// Makes visible the grid of each click flag that is set; the click handlers keep at most
        /// one flag set, so at most one grid comes back.
        /// </summary>
        private void AllHidden()
        {
            if (b_IsGenInfoClicked)
            {
                GeneralInfoGrid.Visibility = Visibility.Visible;
            }

            if (b_IsLocationClicked)
            {
                LocationGrid.Visibility = Visibility.Visible;
            }

            if (b_IsPeopleClicked)
            {
                PeopleGrid.Visibility = Visibility.Visible;
            }

            if (b_IsCamInfoClicked)
            {
               CameraInfoGrid.Visibility = Visibility.Visible;
            }

            if (b_IsTagsClicked)
            {
                TagsGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Collapses all five grids and the dropdown without touching any flag; the MouseEnter
        /// handlers and CloseBtn_Click rely on this.
        /// </summary>
        private void HideAllPanels()
        {
            GeneralInfoGrid.Visibility = Visibility.Collapsed;
            LocationGrid.Visibility = Visibility.Collapsed;
            PeopleGrid.Visibility = Visibility.Collapsed;
            CameraInfoGrid.Visibility = Visibility.Collapsed;
            TagsGrid.Visibility = Visibility.Collapsed;
            InfoDropDown.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Rebinds ListBox_Authors to the Authors of the IPhoto in DataContext; sender and e are
        /// not read, which lets the Enter-key handler call it with nulls.
        /// </summary>
        private void btn_AddAuther_Click(object sender, RoutedEventArgs e)
        {
            IPhoto p = this.DataContext as IPhoto;
            ListBox_Authors.ItemsSource = p.Authors;
        }

        /// <summary>
        /// Rebinds KeywordListBox to the Keywords of the IPhoto in DataContext; like the other add
        /// handlers it ignores its arguments.
        /// </summary>
        private void Add_KeywordBtn_Click(object sender, RoutedEventArgs e)
        {
            IPhoto p = this.DataContext as IPhoto;
            KeywordListBox.ItemsSource = p.Keywords;
        }




        

        private void TxtBox_AddAuthor_KeyDown(object sender, KeyEventArgs e)
        {
            // Return on the author box acts like the add button; passing null is fine because that
            // handler reads neither argument.
            if (e.Key == Key.Return)
            {
                btn_AddAuther_Click(null, null);
            }

        }

        private void TxtBox_AddPerson_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btn_AddPerson_Click(null, null);
            }
        }

        private void KeyWordTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Add_KeywordBtn_Click(null, null);
            }
        }

        



        #endregion

        #endregion


        #region ListBox button events


        /// <summary>
        /// Like the add handler, rebinds ListBox_People to p.People; nothing is removed in this
        /// method, so the list shows whatever the collection already holds.
        /// </summary>
        private void btnRemovePerson_Click(object sender, RoutedEventArgs e)
        {
           
           IPhoto p = this.DataContext as IPhoto;
           ListBox_People.ItemsSource = p.People;
         
        }


        private void ListBox_People_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reapplied on every selection change, keeping the people list to one selected item at
            // a time.
            ListBox_People.SelectionMode = SelectionMode.Single;
        }

        /// <summary>
        /// Rebinds ListBox_Authors to p.Authors, the same step the add handler takes.
        /// </summary>
        private void btnDeleteAuthor_Click(object sender, RoutedEventArgs e)
        {
            IPhoto p = this.DataContext as IPhoto;

            ListBox_Authors.ItemsSource = p.Authors;
        }

        private void btnRemoveTag_Click(object sender, RoutedEventArgs e)
        {
            IPhoto p = this.DataContext as IPhoto;

            KeywordListBox.ItemsSource = p.Keywords;
        }

        private void SelectCurrentItem(object sender, MouseButtonEventArgs e)
        {

        }

        
        private void ListBoxItem_MouseEnter(object sender, MouseEventArgs e)
        {
            

        }

        

        #endregion

        #endregion



    }
}
