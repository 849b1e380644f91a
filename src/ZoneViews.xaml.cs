/*
 * Builds, for one zone, a list with one row per day of the week, each showing that day's profile
 * from the running ProfileInfo, plus a row of four action buttons. Edits, drops and copy dialogs
 * write a day profile into _profileInfo and save it through XMLComponent. They refresh the
 * matching row when it belongs to this zone and raise notifyChange. While a dialog or the shared
 * ExternalWindow editor is open, the buttons are saved and disabled by blockButtonState.
 * restoreButtonState brings them back afterwards, so each block is meant to be followed by one
 * restore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using CalraVia.TelveRix;
using CalraVia.Controls.ThermoProfile;

using ElneViaProfileControl = CalraVia.Controls.ThermoProfile.ElneViaProfileControl;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;

using CalraVia.Core.v3.Localization.WPF;

namespace CalraVia.TelveRix
{
    public partial class ZoneViews : UserControl
    {
        /// <summary>
        /// Copy of the running profile taken at construction; updateProfiles reloads it, and
        /// updateProfileAndRefresh writes changes into it before saving.
        /// </summary>
        ProfileInfo _profileInfo;

        /// <summary>
        /// Controls that the edit and copy actions work on: the selected row from SelectionChanged,
        /// or every day of this zone for copy-to-zone.
        /// </summary>
        List<ElneViaProfileControl> selectedProfileControl = new List<ElneViaProfileControl>();

        Grid gridTabItem;
        ListBox lstProfile;
        public string zone = "";

        ExternalWindow thermoProfileCtrlWindow;

        /// <summary>
        /// One entry per day row, keyed by the day index as int.Parse(day).ToString(), so a day
        /// string "03" is stored under "3".
        /// </summary>
        Dictionary<string, ElneViaProfileControl> arrayObjThermo = new Dictionary<string, ElneViaProfileControl>();
        Dictionary<ListBoxItem, string> dictListItem = new Dictionary<ListBoxItem, string>();

        Button editBtn = new Button();
        Button copyProfileToDayBtn = new Button();
        Button copyToZoneBtn = new Button();
        Button copyToProgramBtn = new Button();

        /// <summary>
        /// Saved IsEnabled values in the fixed order edit, copy-to-day, copy-to-zone,
        /// copy-to-program, as read by setMemButtonState.
        /// </summary>
        bool[] buttonOldState = new bool[4];

        /// <summary>
        /// The ExternalWindow is shared across edits and is reused for every edit started from this
        /// view.
        /// </summary>
        public ZoneViews(string zone, ExternalWindow theExternalWindow)
        {
            thermoProfileCtrlWindow = theExternalWindow;
            InitializeComponent();

            // The field must be set before fillSelectedTab, because profileList reads this.zone
            // when configuring each day control.
            this.zone = zone;

            _profileInfo = XMLComponent.Instance.getRunningProfile();

            fillSelectedTab(zone);
            // No row is selected yet, so the selection-dependent buttons start disabled.
            ButtonEnable(false);

        }

        /// <summary>
        /// Returns the grid built by fillSelectedTab; the caller is responsible for placing it in
        /// the visual tree.
        /// </summary>
        public System.Windows.UIElement getUiEl()
        {
            return gridTabItem;
        }

        /// <summary>
        /// Lays out a two-row grid: row 0 takes the remaining height for the day list, row 1 is 30
        /// pixels high for the buttons, each 160 pixels wide. Click handlers are attached here, so
        /// this must run only once per button set.
        /// </summary>
        void fillSelectedTab(string zone)
        {
            double buttonWidth = 160;
            double buttonHeight = 30;

            gridTabItem = new Grid();
            gridTabItem.Tag = "WPFCanvas/radGridView";
            RowDefinition row1 = new RowDefinition();
            RowDefinition row2 = new RowDefinition();
            row2.Height = new GridLength(buttonHeight, GridUnitType.Pixel);

            gridTabItem.RowDefinitions.Add(row1);
            gridTabItem.RowDefinitions.Add(row2);

            StackPanel stack1 = new StackPanel();
            stack1.Orientation = Orientation.Horizontal;

            editBtn.Width = buttonWidth;
            editBtn.Content = Localize.GetString("edit");
            stack1.Children.Add(editBtn);
            editBtn.Click += new RoutedEventHandler(applyEdit_Click);

            copyProfileToDayBtn.Width = buttonWidth;
            copyProfileToDayBtn.Content = Localize.GetString("cpProfToDay");
            stack1.Children.Add(copyProfileToDayBtn);
            copyProfileToDayBtn.Click += new RoutedEventHandler(applyProfileToDay_Click);

            copyToZoneBtn.Width = buttonWidth;
            copyToZoneBtn.Content = Localize.GetString("cpToZone");
            stack1.Children.Add(copyToZoneBtn);
            copyToZoneBtn.Click += new RoutedEventHandler(applyToZone_Click);

            copyToProgramBtn.Width = buttonWidth;
            copyToProgramBtn.Content = Localize.GetString("cpToProg");
            stack1.Children.Add(copyToProgramBtn);
            copyToProgramBtn.Click += new RoutedEventHandler(applyToProgram_Click);

            stack1.SetValue(Grid.ColumnProperty, 0);
            stack1.SetValue(Grid.RowProperty, 1);
            gridTabItem.Children.Add(stack1);

            UIElement elList = profileList(zone);
            elList.SetValue(Grid.ColumnProperty, 0);
            elList.SetValue(Grid.RowProperty, 0);
            gridTabItem.Children.Add(elList);
        }

        /// <summary>
        /// Only edit and copy-to-day follow the selection; copy-to-zone and copy-to-program are
        /// left as they are.
        /// </summary>
        void ButtonEnable(bool flag)
        {
            editBtn.SetValue(Button.IsEnabledProperty, flag);
            copyProfileToDayBtn.SetValue(Button.IsEnabledProperty, flag);
        }

        void memButtonState()
        {
            buttonOldState[0] = editBtn.IsEnabled;
            buttonOldState[1] = copyProfileToDayBtn.IsEnabled;
            buttonOldState[2] = copyToZoneBtn.IsEnabled;
            buttonOldState[3] = copyToProgramBtn.IsEnabled;
        }

        /// <summary>
        /// Saves first, then disables: a new bool array is all false, so all four buttons turn off.
        /// Reversing the order would save the disabled state.
        /// </summary>
        void blockButtonState()
        {
            memButtonState();

            bool[] newState = new bool[4];
            setMemButtonState(newState);
        }

        /// <summary>
        /// Copy-to-zone and copy-to-program are forced back on whatever was saved; edit and
        /// copy-to-day get their saved values.
        /// </summary>
        void restoreButtonState()
        {
            buttonOldState[2] = true;
            buttonOldState[3] = true;
            setMemButtonState(buttonOldState);
        }

        /// <summary>
        /// Arrays of any length other than four are ignored and leave the buttons unchanged.
        /// </summary>
        void setMemButtonState(bool[] array)
        {
            if (array.Count() != 4)
                return;

            editBtn.SetValue(Button.IsEnabledProperty, array[0]);
            copyProfileToDayBtn.SetValue(Button.IsEnabledProperty, array[1]);
            copyToZoneBtn.SetValue(Button.IsEnabledProperty, array[2]);
            copyToProgramBtn.SetValue(Button.IsEnabledProperty, array[3]);
        }

        /// <summary>
        /// While dragging within 20 pixels of the top or bottom edge of the list, each DragOver
        /// event moves the scroll offset by 1. For example, a pointer at Y = 10 scrolls up, and one
        /// at ActualHeight - 5 scrolls down.
        /// </summary>
        private void ItemsList_DragOver(object sender, DragEventArgs e)
        {
            ListBox list = sender as ListBox;
            ScrollViewer scrollViewer = FindVisualChild<ScrollViewer>(lstProfile);

            double tolerance = 20;
            double verticalPos = e.GetPosition(list).Y;
            double offset = 1;

            if (verticalPos < tolerance) // Top of visible list?
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - offset); //Scroll up.
            }
            else if (verticalPos > list.ActualHeight - tolerance) //Bottom of visible list?
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + offset); //Scroll down.    
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. It returns the first descendant of the requested
        /// type in visit order, or null when none is found below obj.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds one ListBoxItem per entry of dayList. Each day string is parsed to an integer
        /// that indexes the zone's profile array, the dayOfWeek names and the arrayObjThermo key.
        /// </summary>
        UIElement profileList(string zoneId)
        {
            lstProfile = new ListBox();
            lstProfile.SelectionMode = SelectionMode.Single;

            lstProfile.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            lstProfile.HorizontalAlignment = HorizontalAlignment.Stretch;

            ProfileObject[][] profile = _profileInfo.profiles[zoneId];
            foreach (string day in CommonResources.Instance.dayList)
            {
                ListBoxItem item = new ListBoxItem();
                item.BorderThickness = new Thickness(1);
                item.BorderBrush = System.Windows.Media.Brushes.DarkGray;

                item.Tag = "WPFCanvas/dayZoneItem";
                item.HorizontalAlignment = HorizontalAlignment.Stretch;
                item.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                item.Height = 80;

                TextBlock lblDayName = new TextBlock();
                lblDayName.MaxWidth = 150;

                lblDayName.Text = CommonResources.Instance.dayOfWeek[int.Parse(day)];
                lblDayName.SetValue(Grid.ColumnProperty, 0);
                lblDayName.VerticalAlignment = VerticalAlignment.Center;
                lblDayName.HorizontalAlignment = HorizontalAlignment.Center;

                Rectangle borderContainer = new Rectangle();
                borderContainer.Fill = Brushes.White;
                borderContainer.SetValue(Grid.ColumnProperty, 1);

                // Day "2" selects profile[2], the ProfileObject array for that day in this zone.
                ProfileObject[] prof = profile[int.Parse(day)];

                ElneViaProfileControl thermoProf = new ElneViaProfileControl(prof, false,_profileInfo.programType);
                arrayObjThermo[int.Parse(day).ToString()] = thermoProf;
                thermoProf.setValues(CommonResources.Instance.setval(day.ToString(), CommonResources.Instance.dayOfWeek[int.Parse(day)], zone, zone, null));
                thermoProf.SetValue(Grid.ColumnProperty, 1);
                thermoProf.AllowDrop = true;
                // The handler object is not kept in a local afterwards; it is given the control so
                // that drags can start from it.
                DragDropHandler hd = new DragDropHandler(thermoProf);

                thermoProf.Drop += new DragEventHandler(dragElement_Drop);
                thermoProf.MouseDoubleClick += new System.Windows.Input.MouseButtonEventHandler(thermoProfCtrl_MouseDoubleClick);
                thermoProf.Margin = new Thickness(5, 2, 5, 2);
                thermoProf.Width = 300;
                thermoProf.HorizontalAlignment = HorizontalAlignment.Left;

                Grid borderResizable = new Grid();
                borderResizable.HorizontalAlignment = HorizontalAlignment.Stretch;

                ColumnDefinition colStart = new ColumnDefinition();
                ColumnDefinition colDiag = new ColumnDefinition();
                ColumnDefinition colEnd = new ColumnDefinition();
                // Column 0 holds the day name: its star width is clamped between 50 and 200
                // pixels. Column 1 is 310 pixels, the 300-pixel profile plus its 10 pixels of
                // margin. Column 2 takes what remains.
                colStart.Width = new GridLength(2, GridUnitType.Star);
                colStart.MaxWidth = 200;

                colStart.MinWidth = 50;

                colDiag.Width = new GridLength(thermoProf.Width + 10,GridUnitType.Pixel);

                borderResizable.ColumnDefinitions.Add(colStart);
                borderResizable.ColumnDefinitions.Add(colDiag);
                borderResizable.ColumnDefinitions.Add(colEnd);

                // This insertion order puts the profile control at child index 2, which
                // lstProfile_SelectionChanged reads by position.
                borderResizable.Children.Add(lblDayName);
                borderResizable.Children.Add(borderContainer);
                borderResizable.Children.Add(thermoProf);


                item.Content = borderResizable;
                lstProfile.Items.Add(item);
            }
            lstProfile.SelectionChanged += new SelectionChangedEventHandler(lstProfile_SelectionChanged);
            lstProfile.DragOver += new System.Windows.DragEventHandler(this.ItemsList_DragOver);
            return lstProfile;
        }

        /// <summary>
        /// Acts only when exactly one row is selected; otherwise the click does nothing.
        /// </summary>
        void applyEdit_Click(object sender, RoutedEventArgs e)
        {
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

        void applyProfileToDay_Click(object sender, RoutedEventArgs e)
        {
            if (selectedProfileControl.Count == 1)
            {
                try
                {
                    blockButtonState();

                    // ShowDialog blocks until the dialog closes, so the restore and notify step in
                    // applyWin_Closing runs only afterwards.
                    ApplyToSelect applyWin = new ApplyToSelect(selectedProfileControl, ApplyToSelect.CopyType.copyProfileToDay);
                    applyWin.ShowDialog();
                    // Called directly rather than as an event handler, which is why sender and
                    // args are null.
                    applyWin_Closing(null, null);

                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        void applyToZone_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                blockButtonState();
                // The selection is replaced by every day control of this zone, in dictionary
                // order, so the dialog receives the whole zone.
                selectedProfileControl.Clear();

                foreach (KeyValuePair<string, ElneViaProfileControl> objTP in arrayObjThermo)
                {
                    selectedProfileControl.Add(objTP.Value);
                }

                ApplyToSelect applyWin = new ApplyToSelect(selectedProfileControl, ApplyToSelect.CopyType.cpToZone);

                applyWin.ShowDialog();
                applyWin_Closing(null, null);

            }
            catch (Exception)
            {
                throw;
            }


        }

        void applyToProgram_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                blockButtonState();

                // Passes the current selection as it stands, which may hold zero or one control.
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
        /// Runs after every copy dialog: it undoes blockButtonState, raises notifyChange so
        /// listeners can reload, then drops the selection.
        /// </summary>
        void applyWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            restoreButtonState();

            if (notifyChange != null)
            {
                notifyChange(this, null);
            }

            // Emptied here, since with nothing selected no SelectionChanged follows. Clearing a
            // selection raises SelectionChanged, which disables edit and copy-to-day.
            selectedProfileControl.Clear();
            lstProfile.SelectedItem = null;
        }

        /// <summary>
        /// Rebuilds the list from scratch on each change. SelectionMode.Single keeps it to at most
        /// one control.
        /// </summary>
        void lstProfile_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectedProfileControl.Clear();

            if (((ListBox)sender).SelectedItems.Count > 0)
            {
                for (int i = 0; i < ((ListBox)sender).SelectedItems.Count; i++)
                {
                    ListBoxItem item = (ListBoxItem)((ListBox)sender).SelectedItems[i];
                    // Index 2 is the ElneViaProfileControl, the third child added in profileList.
                    ElneViaProfileControl prof = (ElneViaProfileControl)((Grid)item.Content).Children[2];

                    selectedProfileControl.Add(prof);
                }
            }

            ButtonEnable(((ListBox)sender).SelectedItems.Count > 0);
        }

        /// <summary>
        /// The destination's own zone and day decide where the profile is stored, so it may land in
        /// another zone. The whole ProfileInfo is then saved.
        /// </summary>
        void updateProfileAndRefresh(ElneViaProfileControl destThermoProfile, ProfileObject[] sourceValue)
        {

            _profileInfo.setNewDayProfile(destThermoProfile.getValueZone(), int.Parse(destThermoProfile.getValueDay()), sourceValue);
            XMLComponent.Instance.setProfile(_profileInfo);

            // arrayObjThermo holds only this zone's rows, so the on-screen row is refreshed only
            // for a same-zone destination. Day "4" refreshes arrayObjThermo["4"].
            if (destThermoProfile.getValueZone().CompareTo(zone) == 0)
            {
                arrayObjThermo[destThermoProfile.getValueDay()].setNewProfile(sourceValue);
            }

            if (notifyChange != null)
            {
                notifyChange(this, null);
            }

        }

        /// <summary>
        /// Reloads the running profile, then refreshes only the days whose refreshTab entry lists
        /// this zone. If refreshTab[2] contains the zone, row "2" gets profiles[zone][2].
        /// </summary>
        public void updateProfiles()
        {
            _profileInfo = XMLComponent.Instance.getRunningProfile();
            for (int i = 0; i < CommonResources.Instance.refreshTab.Count(); i++)
            {
                foreach (string tabGroup in CommonResources.Instance.refreshTab[i])
                {
                    if (tabGroup.CompareTo(zone) == 0)
                    {
                        ProfileObject[] profile = _profileInfo.profiles[tabGroup][i];
                        arrayObjThermo[i.ToString()].setNewProfile(profile);
                    }
                }
            }
        }

        public event NotifyChangeHandler notifyChange;

        void dragElement_Drop(System.Object sender, System.Windows.DragEventArgs e)
        {

            // This instance is used only to obtain the type that names the drag data format.
            ElneViaProfileControl thermo = new ElneViaProfileControl();
            if (e.Data.GetDataPresent(thermo.GetType()))
            {
                thermo = (ElneViaProfileControl)e.Data.GetData(thermo.GetType());
                ProfileObject[] value = thermo.getProfile();
                // The dragged control's profile is copied onto the control it was dropped on.
                updateProfileAndRefresh((ElneViaProfileControl)sender, value);

            }

            // Effects is set to None whether or not a profile was applied.
            e.Effects = DragDropEffects.None;
        }

        void thermoProfCtrl_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Marks the event handled so the double-click does not keep routing after the editor
            // is opened.
            e.Handled = true;
            editSelectedProfile((ElneViaProfileControl)sender);
        }

        /// <summary>
        /// Opens the shared window non-modally with a new control built from the given one's
        /// profile and program type. The edit is committed later, in thermoProfileCtrlWindow_Hide,
        /// when the window becomes hidden.
        /// </summary>
        void editSelectedProfile(ElneViaProfileControl profile)
        {
            blockButtonState();
            string zoneName = profile.getValueZone();
            string dayOfWeek = profile.getValueDay();

            // Built with true, whereas the list rows are built with false.
            ElneViaProfileControl thermoProf = new ElneViaProfileControl(profile.getProfile(), true,profile.getProgramType());
            // Zone and day are copied into the editor control, so its result is stored back under
            // the same zone and day.
            thermoProf.setValues(CommonResources.Instance.setval(dayOfWeek, "", zoneName, "", XMLComponent.Instance.getRunningProfile().zoneDictionary[zoneName]));

            // A handler is held at most once, even for an edit begun while the editor is open, and
            // removed in thermoProfileCtrlWindow_Hide whenever the window is hidden.
            thermoProfileCtrlWindow.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(thermoProfileCtrlWindow_Hide);
            thermoProfileCtrlWindow.IsVisibleChanged += new DependencyPropertyChangedEventHandler(thermoProfileCtrlWindow_Hide);
            
            Dictionary<ExternalWindow.strLabel, string> labelDic = new Dictionary<ExternalWindow.strLabel, string>();

            labelDic.Add(ExternalWindow.strLabel.btnCancelTxt, Localize.GetString("btnCaptionCancel"));
            labelDic.Add(ExternalWindow.strLabel.supportText, Localize.GetString("lblSupportArea"));
            labelDic.Add(ExternalWindow.strLabel.btnConfirmTxt, Localize.GetString("btnCaptionConfirm"));
            labelDic.Add(ExternalWindow.strLabel.lblDoYouWantToCont, Localize.GetString("lblDoYouWantToCont"));
            labelDic.Add(ExternalWindow.strLabel.lblYes, Localize.GetString("lblYes"));
            labelDic.Add(ExternalWindow.strLabel.lblNo, Localize.GetString("lblNo"));
            labelDic.Add(ExternalWindow.strLabel.lblConfirm, Localize.GetString("lblConfirmation"));
            labelDic.Add(ExternalWindow.strLabel.lblCount, Localize.GetString("lblCountNumber"));
            labelDic.Add(ExternalWindow.strLabel.lblWarning, Localize.GetString("lblCountWarning"));


            thermoProfileCtrlWindow.Init(thermoProf, labelDic);
            thermoProfileCtrlWindow.setWindowLabel(Localize.GetString("lblZone") + ": " + _profileInfo.zoneDictionary[zoneName].Desc + " - " + Localize.GetString("lblDay") + ": " + CommonResources.Instance.dayOfWeek[int.Parse(dayOfWeek)]);


            // A theme failure is logged and the editor still opens.
            try
            {
                CommonResources.Instance.themeParser.ApplyTheme(thermoProfileCtrlWindow);
            }
            catch (Exception e)
            {
                CommonResources.Instance.logger.Log("Errore chiamata THEMEPARSER : " + e);
            }
            thermoProfileCtrlWindow.Show();

        }

        /// <summary>
        /// Acts only when the window goes from visible to hidden: it unsubscribes itself, restores
        /// the buttons, then applies the editor's profile.
        /// </summary>
        void thermoProfileCtrlWindow_Hide(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                thermoProfileCtrlWindow.IsVisibleChanged -= new DependencyPropertyChangedEventHandler(thermoProfileCtrlWindow_Hide);
                restoreButtonState();
                if (((ExternalWindow)sender).getController() != null)
                {
                    // Applies the profile only when its length minus one is at most 12: a 13-entry
                    // profile is saved, a 14-entry one is dropped.
                    if (((ExternalWindow)sender).getController().getProfile().Count() - 1 <= 12)
                    {
                        updateProfileAndRefresh(((ExternalWindow)sender).getController(), ((ExternalWindow)sender).getController().getProfile());
                    }
                }
            }
        }

    }
}
