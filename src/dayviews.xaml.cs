/*
 * Builds a WPF panel for one day of the running profile: a list with one row per zone, each
 * holding the zone name and a profile control for that day, above a bar of edit and copy buttons.
 * Selecting a row records its profile control in selectedProfileControl, which the edit and copy
 * handlers pass to a modal ApplyToSelect window or to the shared ExternalWindow pop-up. Changes
 * from a drop or from the pop-up are written into _profileInfo, saved through XMLComponent,
 * redrawn through arrayObjThermo when they hit the shown day, and announced through notifyChange.
 * Button enabled states are saved before each dialog and restored after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CalraVia.Controls.ThermoProfile;

namespace CalraVia.TelveRix
{
    /// <summary>
    /// Interaction logic for DayViews.xaml
    /// </summary>
    /// 

    public partial class DayViews : UserControl
    {
        #region FIELDS

        /// <summary>
        /// Loaded from XMLComponent's running profile in the constructor and reloaded by
        /// updateProfiles; updateProfileAndRefresh writes edits into it before saving it back.
        /// </summary>
        private ProfileInfo _profileInfo;
        private string selectedProfile = "";

        /// <summary>
        /// Profile controls that the next button action works on. Filled from the list selection,
        /// or with every zone by applyToDay_Click, and emptied after each ApplyToSelect dialog.
        /// </summary>
        private List<ElneViaProfileControl> selectedProfileControl = new List<ElneViaProfileControl>();
        /// <summary>
        /// Day index as text; it is parsed with Int32.Parse wherever an index is needed, so it must
        /// hold a number.
        /// </summary>
        public string day = "";
        /// <summary>
        /// Maps each zone key to the profile control shown in its row, so lookups by zone name
        /// reach the control on screen.
        /// </summary>
        private Dictionary<string, ElneViaProfileControl> arrayObjThermo = new System.Collections.Generic.Dictionary<string, ElneViaProfileControl>();

        //menu buttons
        private Button editBtn = new Button();
        private Button copyProfileToZoneBtn = new Button();
        private Button copyToDayBtn = new Button();
        private Button copyToProgramBtn = new Button();
        /// <summary>
        /// Enabled states of editBtn..copyToProgramBtn, in that order, remembered while a dialog or
        /// pop-up is open.
        /// </summary>
        bool[] buttonOldState = new bool[4];

        /// <summary>
        /// Root of the view, built by fillSelectedTab and handed out by getUiEl: row 0 holds the
        /// zone list, row 1 the button bar.
        /// </summary>
        private System.Windows.Controls.Grid gridTabItem;
        private System.Windows.Controls.ListBox lstProfile;

        /// <summary>
        /// Shared pop-up that edits a single profile; editSelectedProfile fills it and
        /// thermoProfileCtrlWindow_Hide reads the edited profile back.
        /// </summary>
        ExternalWindow thermoProfileCtrlWindow;

        #endregion

        #region SUB

        public DayViews(string day, ExternalWindow theExternalWindow)
        {
            thermoProfileCtrlWindow = theExternalWindow;
            InitializeComponent();
            this.day = day;
            // Must precede fillSelectedTab, which reads the profiles and zones of this object to
            // build one row per zone.
            this._profileInfo = XMLComponent.Instance.getRunningProfile();
            this.fillSelectedTab(Int32.Parse(day));
            // Edit and copy-to-zone need a selected row, so they start disabled;
            // lstProfile_SelectionChanged turns them on.
            ButtonEnable(false);
        }

        /// <summary>
        /// Returns the grid built in the constructor, for a host to place on screen.
        /// </summary>
        public UIElement getUiEl()
        {
            return gridTabItem;
        }


        private void fillSelectedTab(int day)
        {

            Double buttonsWidth = 160;
            Double gridRowHeight = 30;

            gridTabItem = new System.Windows.Controls.Grid();
            gridTabItem.Tag = "WPFCanvas/radGridView";

            // row1 keeps the default star height and takes what is left after the fixed 30-pixel
            // button row.
            RowDefinition row1 = new RowDefinition();
            RowDefinition row2 = new RowDefinition();

            row2.Height = new GridLength(gridRowHeight, GridUnitType.Pixel);

            gridTabItem.RowDefinitions.Add(row1);
            gridTabItem.RowDefinitions.Add(row2);

            StackPanel buttonBar = new StackPanel();
            buttonBar.Orientation = System.Windows.Controls.Orientation.Horizontal;

            editBtn.Width = buttonsWidth;
            editBtn.Content = Localize.GetString("edit");
            buttonBar.Children.Add(editBtn);
            editBtn.Click += new RoutedEventHandler(applyEdit_Click);

            copyProfileToZoneBtn.Width = buttonsWidth;
            copyProfileToZoneBtn.Content = Localize.GetString("cpProfToZone");
            buttonBar.Children.Add(copyProfileToZoneBtn);
            copyProfileToZoneBtn.Click += new RoutedEventHandler(applyProfileToZone_Click);

            // Copying to another day only makes sense with more than one day; otherwise the button
            // is left out of the bar, though the state helpers still set its IsEnabled.
            if (CommonResources.Instance.dayList.Count() > 1)
            {
                copyToDayBtn.Width = buttonsWidth;
                copyToDayBtn.Content = Localize.GetString("cpToDay");
                buttonBar.Children.Add(copyToDayBtn);
                copyToDayBtn.Click += new RoutedEventHandler(applyToDay_Click);
            }

            copyToProgramBtn.Width = buttonsWidth;
            copyToProgramBtn.Content = Localize.GetString("cpToProg");
            buttonBar.Children.Add(copyToProgramBtn);
            copyToProgramBtn.Click += new RoutedEventHandler(applyToProgram_Click);


            buttonBar.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
            buttonBar.SetValue(System.Windows.Controls.Grid.RowProperty, 1);
            gridTabItem.Children.Add(buttonBar);


            // The list is built with this day as the index into each zone's per-day profile array.
            UIElement elList = profileList(day);
            elList.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
            elList.SetValue(System.Windows.Controls.Grid.RowProperty, 0);
            gridTabItem.Children.Add(elList);

        }

        /// <summary>
        /// Touches only edit and copy-to-zone, the two actions that need a selected row; the
        /// copy-to-day and copy-to-program buttons keep their state.
        /// </summary>
        private void ButtonEnable(bool flag)
        {
            editBtn.SetValue(UIElement.IsEnabledProperty, flag);
            copyProfileToZoneBtn.SetValue(UIElement.IsEnabledProperty, flag);
        }

        private void memButtonState()
        {
            buttonOldState[0] = editBtn.IsEnabled;
            buttonOldState[1] = copyProfileToZoneBtn.IsEnabled;
            buttonOldState[2] = copyToDayBtn.IsEnabled;
            buttonOldState[3] = copyToProgramBtn.IsEnabled;
        }

        private void blockButtonState()
        {
            // The states are saved before all four are set to false, the default value of a new
            // bool array.
            memButtonState();
            bool[] newState = new bool[4];
            setMemButtonState(newState);
        }
        private void restoreButtonState()
        {
            // Copy-to-day and copy-to-program are forced back on whatever they were before; edit
            // and copy-to-zone return to their saved states.
            buttonOldState[2] = true;
            buttonOldState[3] = true;
            setMemButtonState(buttonOldState);
        }
        private void setMemButtonState(bool[] array)
        {
            // Any array not of length four is ignored and no button changes.
            if (array.Count() != 4)
                return;

            editBtn.SetValue(UIElement.IsEnabledProperty, array[0]);
            copyProfileToZoneBtn.SetValue(UIElement.IsEnabledProperty, array[1]);
            copyToDayBtn.SetValue(UIElement.IsEnabledProperty, array[2]);
            copyToProgramBtn.SetValue(UIElement.IsEnabledProperty, array[3]);
        }

        void ItemsList_DragOver(object sender, DragEventArgs e)
        {
            ListBox itemsList = sender as ListBox;
            // The ScrollViewer is searched inside lstProfile, the ListBox this handler is attached
            // to.
            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(lstProfile);

            double tolerance = 20; // The distance within the ListBox we want to start scrolling up or down.
            double verticalPos = e.GetPosition(itemsList).Y;
            double offset = 1; // The amount we'd like to scroll by on each drag over event.
            // Example: with an ActualHeight of 400, a pointer at Y 10 scrolls up by 1 and one at Y
            // 390, past 380, scrolls down by 1; between 20 and 380 nothing moves. Each DragOver
            // event repeats the step.
            if (verticalPos < tolerance) // Top of visible list?
            {
                //scroll up
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - offset);
            }
            else if (verticalPos > itemsList.ActualHeight - tolerance) //Bottom of visible list? 
            {
                //scroll down
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + offset);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree: each child is tested before its own subtree, so
        /// the first match in that order is returned, or null when none exists.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj)
                                                            where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem) return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null) return childOfChild;
                }
            }
            return null;
        }

        private UIElement profileList(int day)
        {
            lstProfile = new ListBox();
            lstProfile.SelectionMode = SelectionMode.Single;
            lstProfile.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            lstProfile.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

            // One item per zone, in the dictionary's enumeration order.
            foreach (KeyValuePair<string, ProfileObject[][]> keyValue in _profileInfo.profiles)
            {
                ListBoxItem newItem = new ListBoxItem();
                newItem.BorderThickness = new System.Windows.Thickness(1);
                newItem.BorderBrush = System.Windows.Media.Brushes.DarkGray;
                newItem.Tag = "WPFCanvas/dayZoneItem";

                newItem.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                newItem.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
                newItem.Height = 80;

                TextBlock textZone = new TextBlock();
                textZone.MaxWidth = 150;
                textZone.Text = _profileInfo.zoneDictionary[keyValue.Key].Desc;
                textZone.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);
                textZone.VerticalAlignment = VerticalAlignment.Center;
                textZone.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

                Rectangle clearObj = new Rectangle();
                clearObj.Fill = System.Windows.Media.Brushes.White;
                clearObj.SetValue(System.Windows.Controls.Grid.ColumnProperty, 1);

                // Each zone holds one ProfileObject array per day; day picks the one shown in this
                // row.
                ProfileObject[] data = keyValue.Value[day];

                ElneViaProfileControl profile = new ElneViaProfileControl(data, false, _profileInfo.programType);
                // Registered by zone key so setSelection, updateProfiles and
                // updateProfileAndRefresh can find this row's control.
                arrayObjThermo[keyValue.Key] = profile;
                profile.setValues(CommonResources.Instance.setval(day.ToString(),this.day, keyValue.Key, 
                                                                    _profileInfo.zoneDictionary[keyValue.Key].Desc,
                                                                    XMLComponent.Instance.getRunningProfile().zoneDictionary[keyValue.Key]));
                profile.SetValue(Grid.ColumnProperty, 1);
                // Makes the control a drop target: dragElement_Drop copies the dropped control's
                // profile into this zone.
                profile.AllowDrop = true;

                DragDropHandler clickOndragAndDrop = new DragDropHandler(profile);
                profile.Drop += new System.Windows.DragEventHandler(dragElement_Drop);

                // A double-click opens this zone's profile in the pop-up editor, as the edit
                // button does.
                profile.MouseDoubleClick += thermoProfCtrl_MouseDoubleClick;

                profile.Margin = new System.Windows.Thickness(5, 2, 5, 2);
                profile.Width = 300;
                profile.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                System.Windows.Controls.Grid bodyGrd = new System.Windows.Controls.Grid();
                bodyGrd.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;

                System.Windows.Controls.ColumnDefinition column1 = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition column2 = new System.Windows.Controls.ColumnDefinition();
                System.Windows.Controls.ColumnDefinition column3 = new System.Windows.Controls.ColumnDefinition();

                column1.Width = new GridLength(3, GridUnitType.Star);
                column1.MaxWidth = 200;
                column1.MinWidth = 50;
                // The middle column is 10 pixels wider than the 300-pixel profile control,
                // matching its 5-pixel left and right margins; the third column keeps the default
                // star width.
                column2.Width = new GridLength(profile.Width + 10, GridUnitType.Pixel);

                bodyGrd.ColumnDefinitions.Add(column1);
                bodyGrd.ColumnDefinitions.Add(column2);
                bodyGrd.ColumnDefinitions.Add(column3);

                // Child order matters: lstProfile_SelectionChanged reads Children[2] as the
                // profile control.
                bodyGrd.Children.Add(textZone);
                bodyGrd.Children.Add(clearObj);
                bodyGrd.Children.Add(profile);

                Rectangle selctionToolTip = new Rectangle();

                selctionToolTip.SetValue(System.Windows.Controls.Grid.RowProperty, 0);
                selctionToolTip.SetValue(System.Windows.Controls.Grid.ColumnProperty, 0);

                selctionToolTip.SetValue(System.Windows.Controls.Grid.ColumnSpanProperty, bodyGrd.ColumnDefinitions.Count);

                selctionToolTip.Stroke = new SolidColorBrush(Colors.Red);
                selctionToolTip.VerticalAlignment = VerticalAlignment.Bottom;
                selctionToolTip.Height = 2;

                newItem.Content = bodyGrd;
                lstProfile.Items.Add(newItem);

            } //for each zone

            lstProfile.SelectionChanged += new SelectionChangedEventHandler(lstProfile_SelectionChanged);
            lstProfile.DragOver += new System.Windows.DragEventHandler(this.ItemsList_DragOver);

            return lstProfile;
        }

        private void applyEdit_Click(object sender, RoutedEventArgs e)
        {
            // Editing needs exactly one selected control; with none, nothing happens.
            if (selectedProfileControl.Count == 1)
            {
                try
                {
                    editSelectedProfile(selectedProfileControl[0]);
                }
                catch (Exception)
                {
                    throw;
                }
            }

        }

        private void applyToDay_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                blockButtonState();

                // The list selection is replaced by every zone's control, so the copy covers all
                // zones of this day.
                selectedProfileControl.Clear();
                foreach (KeyValuePair<string, ElneViaProfileControl> item in arrayObjThermo)
                {
                    selectedProfileControl.Add(item.Value);
                }
                ApplyToSelect applyWin = new ApplyToSelect(selectedProfileControl, ApplyToSelect.CopyType.cpToDay);

                // ShowDialog blocks until the dialog closes, and applyWin_Closing is then called
                // directly with null arguments to restore buttons and clear the selection.
                applyWin.ShowDialog();
                applyWin_Closing(null, null);
            }
            catch (Exception)
            {
                throw;
            }

        }


        private void applyProfileToZone_Click(object sender, RoutedEventArgs e)
        {
            if (selectedProfileControl.Count == 1)
            {
                try
                {
                    blockButtonState();
                    ApplyToSelect applyWin = new ApplyToSelect(selectedProfileControl, ApplyToSelect.CopyType.copyProfileToZone);
                    applyWin.ShowDialog();
                    applyWin_Closing(null, null);
                }
                catch (Exception) { throw; }
            }
        }

        private void applyToProgram_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                blockButtonState();

                // Passes the current selection as it is, which may be empty.
                ApplyToSelect applyWin = new ApplyToSelect(selectedProfileControl, ApplyToSelect.CopyType.cpToProgram);
                applyWin.ShowDialog();
                applyWin_Closing(null, null);

            }
            catch (Exception)
            {
                throw;
            }
            
        }

        /// <summary>
        /// Buttons come back first, then listeners are notified. Last, selectedProfileControl is
        /// emptied, and clearing a selection raises SelectionChanged, which disables edit and
        /// copy-to-zone again.
        /// </summary>
        private void applyWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            restoreButtonState();
            if (notifyChange != null)
                notifyChange.Invoke(this, null);

            selectedProfileControl.Clear();
            lstProfile.SelectedItem = null;
        }

        void lstProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is rebuilt from SelectedItems on every change; with single selection mode
            // it holds at most one control.
            selectedProfileControl.Clear();

            if (((ListBox)sender).SelectedItems.Count > 0)
            {
                for (int i = 0; i < ((ListBox)sender).SelectedItems.Count; i++)
                {
                    ListBoxItem item = (ListBoxItem)((ListBox)sender).SelectedItems[i];
                    // Relies on the row layout from profileList, where the profile control is the
                    // third child of the item's grid.
                    ElneViaProfileControl profileControl = (ElneViaProfileControl)
                        ((System.Windows.Controls.Grid)item.Content).Children[2];
                    selectedProfileControl.Add(profileControl);
                }
            }

            ButtonEnable(((ListBox)sender).SelectedItems.Count > 0);

        }

        public void updateProfiles()
        {
            ProfileObject[] profileValues;
            _profileInfo = XMLComponent.Instance.getRunningProfile();
            // Only zones listed in refreshTab for this day are redrawn, with values from the
            // freshly loaded running profile.
            foreach (string profileName in CommonResources.Instance.refreshTab[Int32.Parse(day)])
            {
                try
                {
                    profileValues = _profileInfo.profiles[profileName][Int32.Parse(day)];

                    arrayObjThermo[profileName].setNewProfile(profileValues);
                }
                catch (Exception e)
                {
                    // A failure for one zone, such as a name missing from the profile or from
                    // arrayObjThermo, is logged and the loop goes on to the next.
                    CommonResources.Instance.logger.Log("DayView exception updateporfiles : " + e);
                }
            }

        }

        void thermoProfCtrl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Borders of the previous selection are cleared before the sender becomes the only
            // selected control.
            foreach (ElneViaProfileControl thermoProfileCtrl in selectedProfileControl)
            {
                setSelection(thermoProfileCtrl, false);
            }
            selectedProfile = ((ElneViaProfileControl)sender).getValueDay();
            selectedProfileControl.Clear();
            selectedProfileControl.Add((ElneViaProfileControl)sender);

            foreach (ElneViaProfileControl thermoProfileCtrl in selectedProfileControl)
            {
                setSelection(thermoProfileCtrl, true);
            }
        }

        void setSelection(ElneViaProfileControl profile, bool selected)
        {
            // The control is found again by its zone key in arrayObjThermo; a 3-pixel border marks
            // the selection, 0 removes it.
            if (selected)
                arrayObjThermo[profile.getValueZone()].BorderThickness = new System.Windows.Thickness(3);
            else
                arrayObjThermo[profile.getValueZone()].BorderThickness = new System.Windows.Thickness(0);
        }

        private void updateProfileAndRefresh(ElneViaProfileControl destThermoProfile, ProfileObject[] sourceValue)
        {
            // The new values go into the stored profile under the destination's zone and day, then
            // the whole profile is saved.
            _profileInfo.setNewDayProfile(destThermoProfile.getValueZone(), Int32.Parse(destThermoProfile.getValueDay()), sourceValue);

            XMLComponent.Instance.setProfile(_profileInfo);

            //update only if it's the displayed day
            if (Int32.Parse(destThermoProfile.getValueDay()) == Int32.Parse(day))
                arrayObjThermo[destThermoProfile.getValueZone()].setNewProfile(sourceValue);
            
            if (notifyChange != null)
                notifyChange.Invoke(this, null);
        }
        #region EVENTS

        /// <summary>
        /// Raised after each closed ApplyToSelect dialog and each saved profile change, with null
        /// event arguments.
        /// </summary>
        public event NotifyChangeHandler notifyChange;

        #region Drag And Drop        

        void dragElement_Drop(object sender, System.Windows.DragEventArgs e)
        {
            ElneViaProfileControl dragProfile = new ElneViaProfileControl();
            // The freshly created control serves only to supply the type used as the data format
            // key.
            if (e.Data.GetDataPresent(dragProfile.GetType()))
            {
                dragProfile = (ElneViaProfileControl)e.Data.GetData(dragProfile.GetType());

                ProfileObject[] newValue = dragProfile.getProfile();
                updateProfileAndRefresh((ElneViaProfileControl)sender, newValue);

            }
            // Set whether or not data was accepted, so the drag source sees no copy or move
            // effect.
            e.Effects = DragDropEffects.None;
        }
        #endregion


        void thermoProfCtrl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Marked handled so the double-click does not travel further up the element tree.
            e.Handled = true;
            editSelectedProfile((ElneViaProfileControl)sender);
        }

        private void editSelectedProfile(ElneViaProfileControl profile)
        {
            blockButtonState();
            string zoneName = profile.getValueZone();
            string dayOfWeek = profile.getValueDay();

            // A separate editable control (second argument true) is built from the row's profile,
            // so the row's own control is not the one edited in the pop-up.
            ElneViaProfileControl controller = new ElneViaProfileControl(profile.getProfile(), true, profile.getProgramType());
            // Empty strings take the place of the second day and the zone description passed in
            // profileList.
            controller.setValues(CommonResources.Instance.setval(dayOfWeek, "", zoneName, "", XMLComponent.Instance.getRunningProfile().zoneDictionary[zoneName]));

            // Subscribed at most once, even for an edit begun while the pop-up is open. The hide
            // handler removes it again whenever the window is hidden.
            thermoProfileCtrlWindow.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(thermoProfileCtrlWindow_Hide);
            thermoProfileCtrlWindow.IsVisibleChanged += new DependencyPropertyChangedEventHandler(thermoProfileCtrlWindow_Hide);

            var labels = new Dictionary<ExternalWindow.strLabel, string>();

            labels.Add(ExternalWindow.strLabel.btnCancelTxt, Localize.GetString("btnCaptionCancel"));               //"Cancel"
            labels.Add(ExternalWindow.strLabel.supportText, Localize.GetString("lblSupportArea"));                  //"SUPPORT TEMPERATURES AREA"
            labels.Add(ExternalWindow.strLabel.btnConfirmTxt, Localize.GetString("btnCaptionConfirm"));             //"Confirm"
            labels.Add(ExternalWindow.strLabel.lblDoYouWantToCont, Localize.GetString("lblDoYouWantToCont"));       //"Do you want to continue?"            
            labels.Add(ExternalWindow.strLabel.lblYes, Localize.GetString("lblYes"));                               //"YES"               
            labels.Add(ExternalWindow.strLabel.lblNo, Localize.GetString("lblNo"));                                 //"NO"
            labels.Add(ExternalWindow.strLabel.lblConfirm, Localize.GetString("lblConfirmation"));                  //"Confirmation"            
            labels.Add(ExternalWindow.strLabel.lblCount, Localize.GetString("lblCountNumber"));                // "Number of press"        
            labels.Add(ExternalWindow.strLabel.lblWarning, Localize.GetString("lblCountWarning"));                // "WARNING! Maximum temperature of operation in Human-Body contact has been invalidated!"   

            // Init receives the editing control; the hide handler later reads the result back
            // through getController.
            thermoProfileCtrlWindow.Init(controller, labels);
            
            // A theme failure here or below is logged and the pop-up still opens.
            try
            {
                // The theme is applied once before the window label is set and again after it.
                CommonResources.Instance.themeParser.ApplyTheme(thermoProfileCtrlWindow as DependencyObject);
            }
            catch (Exception e)
            {
                CommonResources.Instance.logger.Log("Errore chiamata THEMEPARSER : " + e);
            }

            // dayOfWeek must parse to a valid index into the dayOfWeek list of CommonResources,
            // and zoneName must exist in zoneDictionary.
            thermoProfileCtrlWindow.setWindowLabel(Localize.GetString("lblZone") + ": " + _profileInfo.zoneDictionary[zoneName].Desc + " - "
                                                    + Localize.GetString("lblDay") + ": " + CommonResources.Instance.dayOfWeek[Int32.Parse(dayOfWeek)]);
            try
            {
                CommonResources.Instance.themeParser.ApplyTheme(thermoProfileCtrlWindow);
            }
            catch (Exception e)
            {
                CommonResources.Instance.logger.Log("Errore chiamata THEMEPARSER : " + e);
            }
            thermoProfileCtrlWindow.Show();

            // Runs as soon as Show returns; the hide handler restores the states again when the
            // pop-up closes.
            restoreButtonState();
        }

        void thermoProfileCtrlWindow_Hide(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to hidden acts; showing the window just reaches the restore call at
            // the end.
            if (!(bool)e.NewValue)
            {
                // Removing with a new delegate works because delegates compare by target and
                // method. Removed on every hide, so a later edit of another view is not saved here.
                thermoProfileCtrlWindow.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(thermoProfileCtrlWindow_Hide);
                restoreButtonState();

                if (thermoProfileCtrlWindow.getController() != null)
                {
                    // The edited profile is saved only with at most 13 entries: 13 entries give 12
                    // and are saved, 14 give 13 and are dropped without a message.
                    if (thermoProfileCtrlWindow.getController().getProfile().Count() - 1 <= 12)
                        updateProfileAndRefresh(thermoProfileCtrlWindow.getController(), thermoProfileCtrlWindow.getController().getProfile());
                }
            }
            // Runs on every visibility change, so on a hide the buttons are restored twice with
            // the same result.
            restoreButtonState();
        }
        #endregion
        #endregion SUB
    }
 

}
