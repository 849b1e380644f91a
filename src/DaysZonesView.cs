/*
 * Builds and runs a schedule editor: a grid of profile controls with one row per entry of the day
 * list and one column per zone. A day header list sits on the left, a zone header list on top and
 * a row of four action buttons below. The header lists and the grid scroll together through paired
 * ScrollChanged handlers. Cell clicks, header selection, Ctrl+C/Ctrl+V, drag and drop, the copy
 * dialog and the shared edit window all write through XMLComponent. Each then refreshes the
 * affected cells, found in arrayObjThermo by day text plus zone key, and most of these paths raise
 * notifyChange. The constructor loads the running profile before fillSelectedTab, which reads it
 * to build the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using System.Windows.Forms.Integration;
using CalraVia.Controls.ThermoProfile;

namespace CalraVia.TelveRix
{
    /// <summary>
    /// Interaction logic for DaysZonesView.xaml
    /// </summary>
    public partial class DaysZonesView : UserControl
    {
        /// <summary>
        /// Local snapshot of the running profile. It is reloaded from XMLComponent after writes, so
        /// between reloads it can lag behind the stored profile.
        /// </summary>
        ProfileInfo _profileInfo=null;

        /// <summary>
        /// Root element of the whole view, built in code by fillSelectedTab and handed out by
        /// getUiEl.
        /// </summary>
        Grid gridTabItem = null;

        /// <summary>
        /// Scroll viewer around the cell grid. fillProfileGrid replaces it on every rebuild, so
        /// scroll handlers always reach the current one through this field.
        /// </summary>
        ScrollViewer scView = new ScrollViewer();
        /// <summary>
        /// Hosts the zone header list; its horizontal offset is kept equal to scView's.
        /// </summary>
        ScrollViewer zoneScroller = new ScrollViewer();
        /// <summary>
        /// Hosts the day header list; its vertical offset is kept equal to scView's.
        /// </summary>
        ScrollViewer dayScroller = new ScrollViewer();

        /// <summary>
        /// Cell grid holding one profile control per day and zone, recreated on every rebuild.
        /// </summary>
        CustomGrid profGrid = null;
        ListBox lstZone = new ListBox();
        ListBox lstDays = new ListBox();

        Button editBtn = new Button();
        Button copyToZoneBtn = new Button();
        Button copyToDayBtn = new Button();
        Button copyToProgramBtn = new Button();

        /// <summary>
        /// Cells currently selected, either picked one by one or filled from a whole day row or
        /// zone column. The buttons, copy and paste, and the copy dialog all act on this list.
        /// </summary>
        List<ElneViaProfileControl> selectedProfileControl = new List<ElneViaProfileControl>();
        /// <summary>
        /// Every cell control by key day text plus zone key with no separator, so day "3" and zone
        /// key "A" give "3A". A rebuild overwrites the entries for the same keys.
        /// </summary>
        Dictionary<String, ElneViaProfileControl> arrayObjThermo = new Dictionary<String, ElneViaProfileControl>();

        /// <summary>
        /// Edit window given to the constructor and reused for every single-cell edit.
        /// </summary>
        ExternalWindow thermoProfileCtrlWindow = null;
        /// <summary>
        /// Saved enabled states of the four buttons, in the order edit, copy to zone, copy to day,
        /// copy to program.
        /// </summary>
        bool[] buttonOldState = new bool[4];

        private Grid _gridFillProfile = null;
        private UIElement _profileGrid = null;
        /// <summary>
        /// Header item last picked up for dragging; the day and zone drop handlers read it as the
        /// drag source.
        /// </summary>
        ListBoxItem movedItem = null;
        /// <summary>
        /// Raised with a null argument after profile data is changed by this view.
        /// </summary>
        public event NotifyChangeHandler notifyChange;

        /// <summary>
        /// Pointer position at the last left press on a header item, measured against the window
        /// root, used to detect the start of a drag.
        /// </summary>
        private Point startPoint = new Point();

        public DaysZonesView(ExternalWindow externalWindow)
        {
            thermoProfileCtrlWindow = externalWindow;
            InitializeComponent();
            //Carico il profilo in visualizzazione
            _profileInfo = XMLComponent.Instance.getRunningProfile();
            //Riempio il gridProfile
            fillSelectedTab();
            // Starts with edit, copy to zone and copy to day disabled, since nothing is selected
            // yet.
            ButtonEnable(false);
        }

        /// <summary>
        /// Metodo che restituisce l'el UI gestito dalla classe
        /// </summary>
        /// <returns></returns>
        public UIElement getUiEl()
        {
            // Returns the root built in code, not the XAML content of the control; the caller must
            // place this element to show the view.
            return gridTabItem;
        }

        /// <summary>
        /// Popola tanto la griglia di gestione quanto i bottoni posti sotto
        /// </summary>
        private void fillSelectedTab()
        {
            // Each of the four buttons gets this fixed width, and the button row below the grid
            // gets the fixed height.
            double widthMinCell = 160;
            double heightDefButtonPanel = 30;

            //Riga per la visualizzazione dei bottoni di apply delle imgs su gruppi di profili
            gridTabItem = new Grid();
            // Tag read elsewhere to tell the element apart, for example by the theme or the host;
            // the same pattern is used on the lists and cells.
            gridTabItem.Tag = "WPFCanvas/radGridView";
            RowDefinition rowTablProf = new RowDefinition();
            RowDefinition rowPulsant = new RowDefinition();

            //Setto l'heights del panel di apply
            rowPulsant.Height = new GridLength(heightDefButtonPanel, GridUnitType.Pixel);
            //Aggiungo a GridView
            gridTabItem.RowDefinitions.Add(rowTablProf);
            // Row 0 takes the remaining height for the grid area, row 1 is the fixed 30 px button
            // strip.
            gridTabItem.RowDefinitions.Add(rowPulsant);
            //Creo lo stackpanel di apply
            StackPanel spanel = new StackPanel();
            spanel.Orientation = Orientation.Horizontal;

            editBtn.Width = widthMinCell;
            editBtn.Content = Localize.GetString("edit");
            spanel.Children.Add(editBtn);
            editBtn.Click += applyEdit_Click;

            copyToZoneBtn.Width = widthMinCell;
            copyToZoneBtn.Content = Localize.GetString("cpToZone");
            spanel.Children.Add(copyToZoneBtn);
            copyToZoneBtn.Click += applyToZone_Click;

            copyToDayBtn.Width = widthMinCell;
            copyToDayBtn.Content = Localize.GetString("cpToDay");
            spanel.Children.Add(copyToDayBtn);
            copyToDayBtn.Click += applyToDay_Click;

            copyToProgramBtn.Width = widthMinCell;
            copyToProgramBtn.Content = Localize.GetString("cpToProg");
            spanel.Children.Add(copyToProgramBtn);
            copyToProgramBtn.Click += applyToProgram_Click;

            //Aggiungo al GridView lo stackpanel di apply
            spanel.SetValue(Grid.ColumnProperty, 0);
            // The button strip sits in row 1, under the grid area.
            spanel.SetValue(Grid.RowProperty, 1);
            gridTabItem.Children.Add(spanel);

            //Creo il grid di riempimento
            _gridFillProfile = new Grid();
            _gridFillProfile.SetValue(Grid.ColumnProperty, 0);
            // Inner layout: row 0 of 50 px holds the zone headers, row 1 the rest; column 0 of 150
            // px holds the day headers, column 1 the cells.
            _gridFillProfile.SetValue(Grid.RowProperty, 0);

            RowDefinition rowZlstB = new RowDefinition();
            rowZlstB.Height = new GridLength(50);
            _gridFillProfile.RowDefinitions.Add(rowZlstB);
            _gridFillProfile.RowDefinitions.Add(new RowDefinition());

            ColumnDefinition colDlstL = new ColumnDefinition();
            colDlstL.Width = new GridLength(150);
            _gridFillProfile.ColumnDefinitions.Add(colDlstL);
            _gridFillProfile.ColumnDefinitions.Add(new ColumnDefinition());

            lstDays.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            lstDays.HorizontalAlignment = HorizontalAlignment.Stretch;
            lstDays.SelectionMode = SelectionMode.Single;
            lstDays.SelectionChanged += new SelectionChangedEventHandler(lstDays_SelectionChanged);
            // Dropping a day header onto another day header copies that day, so the list must
            // accept drops.
            lstDays.AllowDrop = true;

            dayScroller.ScrollChanged += new ScrollChangedEventHandler(dayScroller_ScrollChanged);
            // The header scrollbars stay hidden; scrolling is driven from scView through
            // scView_ScrollChanged.
            dayScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            dayScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            dayScroller.Content = lstDays;

            dayScroller.SetValue(Grid.RowProperty, 0);
            dayScroller.SetValue(Grid.ColumnProperty, 0);
            // Ctrl+C and Ctrl+V on the day list copy a whole day, see dayScrlCtrlCV_KeyDown.
            dayScroller.KeyDown += new KeyEventHandler(dayScrlCtrlCV_KeyDown);
            Grid dayGridFooter = new Grid();

            RowDefinition rowDayFirst = new RowDefinition();
            RowDefinition rowDayLast = new RowDefinition();
            // The 16 px bottom row is left empty, so the day list ends above the bottom edge of
            // the grid area.
            rowDayLast.Height = new GridLength(16, GridUnitType.Pixel);
            dayGridFooter.RowDefinitions.Add(rowDayFirst);
            dayGridFooter.RowDefinitions.Add(rowDayLast);

            dayGridFooter.Children.Add(dayScroller);

            dayGridFooter.SetValue(Grid.RowProperty, 1);
            dayGridFooter.SetValue(Grid.ColumnProperty, 0);
            _gridFillProfile.Children.Add(dayGridFooter);

            //StackPanel che contine i profili delle zone
            FrameworkElementFactory ifactory = new FrameworkElementFactory(typeof(WrapPanel));
            // The zone items are laid out side by side in a horizontal WrapPanel, so the header
            // runs across like the grid columns.
            ifactory.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal);

            lstZone.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            lstZone.HorizontalAlignment = HorizontalAlignment.Stretch;
            lstZone.SelectionMode = SelectionMode.Single;
            lstZone.ItemsPanel = new ItemsPanelTemplate(ifactory);
            lstZone.SelectionChanged += new SelectionChangedEventHandler(lstZone_SelectionChanged);
            // Dropping a zone header onto another copies that zone, so the list must accept drops.
            lstZone.AllowDrop = true;

            zoneScroller.ScrollChanged += new ScrollChangedEventHandler(zoneScroller_ScrollChanged);
            zoneScroller.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            zoneScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            zoneScroller.Content = lstZone;


            zoneScroller.SetValue(Grid.RowProperty, 0);
            zoneScroller.SetValue(Grid.ColumnProperty, 0);
            zoneScroller.KeyDown += new KeyEventHandler(zoneScrlCtrlCV_KeyDown);
            Grid zonesGridFooter = new Grid();

            ColumnDefinition columnZoneFirst = new ColumnDefinition();
            ColumnDefinition columnZoneLast = new ColumnDefinition();
            // The 13 px right column is left empty, so the zone list ends before the right edge of
            // the grid area.
            columnZoneLast.Width = new GridLength(13, GridUnitType.Pixel);

            zonesGridFooter.ColumnDefinitions.Add(columnZoneFirst);
            zonesGridFooter.ColumnDefinitions.Add(columnZoneLast);

            zonesGridFooter.Children.Add(zoneScroller);

            zonesGridFooter.SetValue(Grid.RowProperty, 0);
            zonesGridFooter.SetValue(Grid.ColumnProperty, 1);

            _gridFillProfile.Children.Add(zonesGridFooter);

            // The cell grid goes into row 1, column 1, beside the day headers and under the zone
            // headers.
            _profileGrid = fillProfileGrid();

            _profileGrid.SetValue(Grid.ColumnProperty, 1);
            _profileGrid.SetValue(Grid.RowProperty, 1);
            _gridFillProfile.Children.Add(_profileGrid);
            gridTabItem.Children.Add(_gridFillProfile);
        }

        public void updateFillProfileGrid()
        {
            _profileInfo = XMLComponent.Instance.getRunningProfile();

            // The cell grid and the header items are rebuilt from the running profile. The header
            // lists and the button area built in fillSelectedTab stay in place.
            _gridFillProfile.Children.Remove(_profileGrid);
            // The header items are cleared before fillProfileGrid adds them again; without this
            // each rebuild would append a second set of days and zones.
            lstDays.Items.Clear();
            lstZone.Items.Clear();

            _profileGrid = fillProfileGrid();
            _profileGrid.SetValue(Grid.ColumnProperty, 1);
            _profileGrid.SetValue(Grid.RowProperty, 1);
            _gridFillProfile.Children.Add(_profileGrid);
        }

        /// <summary>
        /// Metodo di popolamento del grigliato contenete gli oggetti thermoprofile control relativi
        /// agli stati delle zone, assegnati in riga per ogni giorno
        /// </summary>
        /// <returns></returns>
        private UIElement fillProfileGrid()
        {
            // Builds a new scroll viewer and cell grid from _profileInfo and fills both header
            // lists. The caller must have emptied the lists, since items are only added. Rows
            // follow CommonResources dayList and columns follow the zone entries, with fixed sizes
            // so headers line up with cells: 84 px per day row and 300 px per zone column.
            scView = new ScrollViewer();
            scView.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            scView.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            scView.Background = Brushes.White;
            profGrid = new CustomGrid();
            profGrid.ShowGridLines = false;

            // While dragging over the grid, DragOverUpdateViewDayZone scrolls the view near its
            // edges.
            profGrid.DragOver += new DragEventHandler(DragOverUpdateViewDayZone);
            //POPOLO LE RIGHE
            int idx = 0;
            int defHeigthRow = 84;
            // Each string of dayList must parse as an integer that indexes dayOfWeek and the
            // per-zone profile arrays.
            foreach (string day in CommonResources.Instance.dayList)
            {
                idx++;

                RowDefinition row = new RowDefinition();
                row.Height = new GridLength(defHeigthRow, GridUnitType.Pixel);
                profGrid.RowDefinitions.Add(row);

                ListBoxItem itemDay = new ListBoxItem();

                itemDay.HorizontalAlignment = HorizontalAlignment.Stretch;
                itemDay.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                itemDay.VerticalAlignment = VerticalAlignment.Stretch;
                itemDay.VerticalContentAlignment = VerticalAlignment.Stretch;
                // The item height equals the grid row height, so each day header stays level with
                // its row of cells.
                itemDay.Height = defHeigthRow;

                TextBlock dayText = new TextBlock();
                dayText.Text = CommonResources.Instance.dayOfWeek[Int32.Parse(day)];
                // The day name, not the day number, is the tag; getIdDayFromDayName turns it back
                // into the index.
                dayText.Tag = dayText.Text;
                dayText.SetValue(Grid.ColumnProperty, 0);
                dayText.VerticalAlignment = VerticalAlignment.Center;
                dayText.HorizontalAlignment = HorizontalAlignment.Center;

                Rectangle colRect = new Rectangle();
                colRect.SetValue(Grid.RowProperty, 0);
                colRect.SetValue(Grid.ColumnProperty, 0);
                colRect.Margin = new Thickness(0, 0, 0, 1);
                colRect.VerticalAlignment = VerticalAlignment.Bottom;
                colRect.HorizontalAlignment = HorizontalAlignment.Stretch;

                // The last day gets no stroke, and a rectangle with neither stroke nor fill draws
                // nothing, so only rows before the last show a separator line.
                if (idx != CommonResources.Instance.dayList.Count)
                {
                    colRect.Stroke = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);
                }

                colRect.StrokeThickness = 2;

                Grid dayCell = new Grid();
                dayCell.Children.Add(dayText);
                dayCell.Children.Add(colRect);

                itemDay.Content = dayCell;

                itemDay.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(List_PreviewMouseLeftButtonDown);
                itemDay.PreviewMouseMove += new MouseEventHandler(List_MouseMove);
                // Each new item gets its own handlers, so a rebuild does not stack handlers on old
                // items.
                itemDay.Drop += new DragEventHandler(dragDay_Drop);

                lstDays.Items.Add(itemDay);
            }

            //Assegno alla lista di sinistra i conetnuti dei nomi delle righe
            lstDays.DragOver -= new DragEventHandler(DragOverUpdateViewDayZone);
            // The lists outlive rebuilds, so the handler is removed before it is added; delegates
            // to the same method on the same object compare equal, which keeps exactly one
            // subscription.
            lstDays.DragOver += new DragEventHandler(DragOverUpdateViewDayZone);
            lstDays.Tag = "WPFCanvas/dayZoneItem";

            //POPOLO LE COLONNE
            int zoneIdx = 0;
            int colDefWidth = 300;
            int rowDefHeigth = 45;
            // One header item and one grid column for each entry of zoneDictionary, in its
            // enumeration order.
            foreach (var item in _profileInfo.zoneDictionary)
            {
                zoneIdx++;

                ColumnDefinition col = new ColumnDefinition();
                col.Width = new GridLength(colDefWidth);
                profGrid.ColumnDefinitions.Add(col);

                ListBoxItem itemZone = new ListBoxItem();

                itemZone.HorizontalAlignment = HorizontalAlignment.Stretch;
                itemZone.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                itemZone.VerticalContentAlignment = VerticalAlignment.Stretch;
                itemZone.VerticalAlignment = VerticalAlignment.Stretch;
                // The item width equals the 300 px grid column, so each zone header stays above
                // its column.
                itemZone.Width = colDefWidth;
                itemZone.Height = rowDefHeigth;

                TextBlock zoneText = new TextBlock();
                zoneText.Text = item.Value.Desc;
                // The zone key, not the description, is what getHeaderTag gives back. The zone key
                // is then used directly as the dictionary key.
                zoneText.Tag = item.Key;
                zoneText.SetValue(Grid.ColumnProperty, 0);
                zoneText.VerticalAlignment = VerticalAlignment.Center;
                zoneText.HorizontalAlignment = HorizontalAlignment.Center;

                Rectangle colRect = new Rectangle();
                colRect.SetValue(Grid.RowProperty, 0);
                colRect.SetValue(Grid.ColumnProperty, 0);
                colRect.Margin = new Thickness(0, 0, 1, 0);
                colRect.VerticalAlignment = VerticalAlignment.Center;
                colRect.HorizontalAlignment = HorizontalAlignment.Right;

                // As with the days, the separator is left out after the last zone.
                if (zoneIdx != _profileInfo.zoneDictionary.Count)
                {
                    colRect.Stroke = new SolidColorBrush(System.Windows.Media.Colors.DarkGray);
                }
                colRect.StrokeThickness = 2;
                colRect.Height = 50;

                Grid zoneCell = new Grid();
                zoneCell.Children.Add(zoneText);
                zoneCell.Children.Add(colRect);

                itemZone.Content = zoneCell;
                itemZone.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(List_PreviewMouseLeftButtonDown);
                itemZone.PreviewMouseMove += new MouseEventHandler(List_MouseMove);

                itemZone.Drop += new DragEventHandler(dragZone_Drop);

                lstZone.Items.Add(itemZone);
            }

            lstZone.DragOver -= new DragEventHandler(DragOverUpdateViewDayZone);
            lstZone.DragOver += new DragEventHandler(DragOverUpdateViewDayZone);
            lstZone.Tag = "WPFCanvas/dayZoneItem";
            // i counts grid rows. Inside, j counts grid columns in the enumeration order of
            // profiles.
            int i = 0;

            foreach (string day in CommonResources.Instance.dayList)
            {

                int j = 0;
                foreach (var item in _profileInfo.profiles)
                {
                    // profiles maps a zone key to an array indexed by day number. This element is
                    // that zone's profile for this day.
                    ProfileObject[] val = item.Value[Int32.Parse(day)];
                    ElneViaProfileControl thermoProfCtrl = new ElneViaProfileControl(val, false, _profileInfo.programType);

                    thermoProfCtrl.Tag = "WPFCanvas/WPFSelectedItem";
                    // Same key scheme as arrayObjThermo: day text followed by the zone key.
                    String key = day + item.Key;

                    arrayObjThermo[key] = thermoProfCtrl;
                    thermoProfCtrl.MouseDown += thermoProfCtrl_MouseDown;
                    // Every zone key in profiles must also be in zoneDictionary, or this lookup
                    // throws. setSelection and the drop and paste paths later rebuild the
                    // dictionary key from getValueDay and getValueZone of the control.
                    thermoProfCtrl.setValues(CommonResources.Instance.setval(day, CommonResources.Instance.dayOfWeek[Int32.Parse(day)], item.Key, _profileInfo.zoneDictionary[item.Key].Desc, XMLComponent.Instance.getRunningProfile().zoneDictionary[item.Key]));

                    thermoProfCtrl.SetValue(Grid.ColumnProperty, j);
                    thermoProfCtrl.SetValue(Grid.RowProperty, i);
                    thermoProfCtrl.Margin = new Thickness(2, 2, 2, 2);
                    thermoProfCtrl.AllowDrop = true;

                    // The DragDropHandler object is not stored; only its construction with the
                    // control is used here.
                    DragDropHandler ddh = new DragDropHandler(thermoProfCtrl);

                    // Dropping one profile cell on another copies the dragged profile into the
                    // target, see dragElement_Drop.
                    thermoProfCtrl.Drop += new DragEventHandler(dragElement_Drop);

                    thermoProfCtrl.MouseDoubleClick += new MouseButtonEventHandler(thermoProfCtrl_MouseDoubleClick);
                    profGrid.Children.Add(thermoProfCtrl);
                    j++;
                }
                i++;
            }

            scView.KeyDown += new KeyEventHandler(scView_KeyDown);

            scView.Content = profGrid;

            // Grid scrolling moves both header lists, see scView_ScrollChanged.
            scView.ScrollChanged += scView_ScrollChanged;
            return scView;
        }

        /// <summary>
        /// Metodo di abilitazione dei bottoni di apply livelli verticali-orizzontali e istanze profilo
        /// </summary>
        /// <param name="flag"></param>
        private void ButtonEnable(bool flag)
        {
            // Only the edit button follows the flag. Copy to zone and copy to day are always
            // switched off here; the list selection handlers switch them back on. Copy to program
            // is left as it is.
            editBtn.SetValue(Button.IsEnabledProperty, flag);
            copyToZoneBtn.SetValue(Button.IsEnabledProperty, false);
            copyToDayBtn.SetValue(Button.IsEnabledProperty, false);
        }

        /// <summary>
        /// Metodi di salvataggio/ripristino e

        /// Metodo di blocco/sblocco dello stato dei bottoni di apply
        /// durante la gestione della finestra modale di editing di un profilo
        /// </summary>
        private void memButtonState()
        {
            // Saves the current states so restoreButtonState can put them back after a dialog or
            // edit window closes.
            buttonOldState[0] = editBtn.IsEnabled;
            buttonOldState[1] = copyToZoneBtn.IsEnabled;
            buttonOldState[2] = copyToDayBtn.IsEnabled;
            buttonOldState[3] = copyToProgramBtn.IsEnabled;
        }

        private void blockButtonState()
        {
            memButtonState();
            // A new bool array starts all false, so this disables every button while the saved
            // states are kept.
            bool[] arr = new bool[4];
            setMemButtonState(arr);
        }

        private void restoreButtonState()
        {
            setMemButtonState(buttonOldState);
        }

        private void setMemButtonState(bool[] array)
        {
            // Any array that does not hold exactly four values is ignored and no button changes.
            if (array.Count() != 4) return;
            editBtn.SetValue(Button.IsEnabledProperty, array[0]);
            copyToZoneBtn.SetValue(Button.IsEnabledProperty, array[1]);
            copyToDayBtn.SetValue(Button.IsEnabledProperty, array[2]);
            copyToProgramBtn.SetValue(Button.IsEnabledProperty, array[3]);
        }

        //CALLBACK DEL PANEL CHE CONTIENE I GIORNI SELEZIONATI
        void lstDays_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Pulisco i profili selezionati e rimpiazzo con quelli del giorno

            lstZone.SelectedIndex = -1;
            // Selecting a day replaces any earlier selection with every cell of that day, one per
            // zone.
            cleanSelectedItems();

            if (((ListBox)sender).SelectedItems.Count > 0)
            {
                string getVal = getHeaderTag(((ListBoxItem)((ListBox)sender).SelectedItems[0]));
                // The header tag is the day name; its index in dayOfWeek, written as text, is the
                // day part of the cell key.
                String day = getIdDayFromDayName(getVal).ToString();
                foreach (var item in _profileInfo.profiles)
                {
                    selectedProfileControl.Add(arrayObjThermo[day + item.Key]);
                }

                foreach (var profileCtrl in selectedProfileControl)
                {
                    setSelection(profileCtrl, true);
                }
                
                editBtn.IsEnabled = false;
                copyToZoneBtn.IsEnabled = false;
                // With a whole day selected, copy to day is the only enabled action.
                copyToDayBtn.IsEnabled = true;
            }
        }

        //CALLBACK DEL PANEL CHE CONTIENE LE ZONE SELEZIONATE
        void lstZone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Pulisco i profili selezionati e rimpiazzo con quelli della zona

            lstDays.SelectedIndex = -1;
            // Selecting a zone replaces any earlier selection with every cell of that zone, one
            // per entry of dayList.
            cleanSelectedItems();

            if (((ListBox)sender).SelectedItems.Count > 0)
            {
                // For zone items the header tag is the zone key itself, so it can be appended to
                // the day strings directly.
                string zoneId = getHeaderTag(((ListBoxItem)((ListBox)sender).SelectedItems[0]));

                for (int i = 0; i < CommonResources.Instance.dayList.Count; i++)
                {
                    selectedProfileControl.Add(arrayObjThermo[CommonResources.Instance.dayList[i] + zoneId]);
                }

                foreach (var profileCtrl in selectedProfileControl)
                {
                    setSelection(profileCtrl, true);
                }

                editBtn.IsEnabled = false;
                copyToZoneBtn.IsEnabled = true;
                copyToDayBtn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Reads the tag of the first child of the item's Grid content, which fillProfileGrid sets
        /// to the header TextBlock. That is the day name for day items and the zone key for zone
        /// items.
        /// </summary>
        private string getHeaderTag(ListBoxItem ls)
        {
            Grid g = (Grid)ls.Content;
            return ((TextBlock)g.Children[0]).Tag.ToString();
        }

        /// <summary>
        /// Remembers where the press happened so List_MouseMove can measure how far the pointer has
        /// travelled.
        /// </summary>
        private void List_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);

        }

        private void List_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = startPoint - mousePos;

            // A drag starts when the pointer has moved past the system threshold on either axis.
            if (e.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance) && sender is ListBoxItem)
            {

                // The item is both the drag source and the data object. The drop handlers then
                // test for data of the ListBoxItem type and read the source from movedItem.
                ListBoxItem draggableItem = sender as ListBoxItem;
                movedItem = draggableItem;

                DragDrop.DoDragDrop(draggableItem, draggableItem, DragDropEffects.Move);

            }
        }

        /// <summary>
        /// Walks up the visual tree from current, itself included, and returns the first element of
        /// type T, or null when the root is passed without a match.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Clears the list selection and the selected cells. A sender that is not a ListBox leaves
        /// lst null, and the failure is swallowed before cleanSelectedItems runs.
        /// </summary>
        private void Scroller_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                ListBox lst = sender as ListBox;
                lst.SelectedIndex = -1;
            }
            catch (Exception ex)
            {
            }
            cleanSelectedItems();
        }

        /// <summary>
        /// Auto-scrolls while dragging. When the pointer, measured against the cell grid, comes
        /// within 40 px of an edge of the visible area, the matching header scroller moves by a
        /// fixed step. The grid follows through the scroll sync handlers.
        /// </summary>
        private void DragOverUpdateViewDayZone(object sender, DragEventArgs e)
        {
            double arg_ViewZoneHeightDim = 40;
            double arg_ViewZoneWidthDim = 40;

            // Names are swapped: x holds the vertical coordinate and y the horizontal one.
            double x = e.GetPosition(profGrid).Y;
            double y = e.GetPosition(profGrid).X;

            double dragWidthScrollOffset = 200;
            double dragHeightScrollOffset = 40;

            // Example: offset 300, viewport 600 and pointer at 880 give 300 + 600 - 880 = 20,
            // under 40, so the next branch scrolls right to 500. A pointer at 320 gives 320 - 300
            // = 20 and scrolls left by 200 instead.
            if (arg_ViewZoneWidthDim > y - zoneScroller.HorizontalOffset)
            {
                zoneScroller.ScrollToHorizontalOffset(zoneScroller.HorizontalOffset - dragWidthScrollOffset);
            }
            else if (arg_ViewZoneWidthDim > zoneScroller.HorizontalOffset + zoneScroller.ViewportWidth - y)
            {
                zoneScroller.ScrollToHorizontalOffset(zoneScroller.HorizontalOffset + dragWidthScrollOffset);
            }

            // Rows scroll in 40 px steps, against 200 px for columns.
            if (arg_ViewZoneHeightDim > x - dayScroller.VerticalOffset)
            {
                dayScroller.ScrollToVerticalOffset(dayScroller.VerticalOffset - dragHeightScrollOffset);
            }
            else if (arg_ViewZoneHeightDim > dayScroller.VerticalOffset + dayScroller.ViewportHeight - x)
            {
                dayScroller.ScrollToVerticalOffset(dayScroller.VerticalOffset + dragHeightScrollOffset);
            }

        }

        /// <summary>
        /// Copy and paste of a single cell. The key states are read at event time, so both keys
        /// must be held, and only the left Ctrl key counts.
        /// </summary>
        private void scView_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.C) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (selectedProfileControl.Count == 1)
                {
                    // The copied cell goes into shared CommonResources, so it can be pasted in
                    // another view that reads the same field. A copy with zero or several selected
                    // cells empties it.
                    CommonResources.Instance.thermoProfileCtrlC = selectedProfileControl[0];
                }
                else
                {
                    CommonResources.Instance.thermoProfileCtrlC = null;
                }
            }

            if (Keyboard.IsKeyDown(Key.V) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {

                if (selectedProfileControl.Count == 1 && CommonResources.Instance.thermoProfileCtrlC != null)
                {
                    // Pastes the profile held by the copied control at paste time into the one
                    // selected cell.
                    updateProfileAndRefresh(selectedProfileControl[0], CommonResources.Instance.thermoProfileCtrlC.getProfile());
                }
            }
        }

        private void zoneScrlCtrlCV_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.C) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (lstZone.SelectedIndex != -1)
                {
                    // Stores the zone header item; the paste reads its tag, which is the zone key.
                    CommonResources.Instance.zoneCtrlC = lstZone.SelectedItem as ListBoxItem;
                }
                else
                {
                    CommonResources.Instance.zoneCtrlC = null;
                }
            }

            if (Keyboard.IsKeyDown(Key.V) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {

                if (lstZone.SelectedIndex != -1 && CommonResources.Instance.zoneCtrlC != null)
                {
                    String fromZoneName = getHeaderTag(CommonResources.Instance.zoneCtrlC);
                    String toZoneName = getHeaderTag(lstZone.SelectedItem as ListBoxItem);

                    // Copies every day of the copied zone into the selected zone, see
                    // copyZoneToZone.
                    copyZoneToZone(fromZoneName, toZoneName);
                }
            }
        }

        private void dayScrlCtrlCV_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.C) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                if (lstDays.SelectedIndex != -1)
                {
                    CommonResources.Instance.dayCtrlC = lstDays.SelectedItem as ListBoxItem;
                }
                else
                {
                    CommonResources.Instance.dayCtrlC = null;
                }
            }

            if (Keyboard.IsKeyDown(Key.V) && Keyboard.IsKeyDown(Key.LeftCtrl))
            {

                if (lstDays.SelectedIndex != -1 && CommonResources.Instance.dayCtrlC != null)
                {
                    String fromDayName = getHeaderTag(CommonResources.Instance.dayCtrlC);
                    String toDayName = getHeaderTag(lstDays.SelectedItem as ListBoxItem);

                    // Both day names are turned back into indices before the copy.
                    copyDayToDay(getIdDayFromDayName(fromDayName), getIdDayFromDayName(toDayName));
                }
            }
        }

        #region ApplyPanelButtons

        private void applyEdit_Click(object sender, RoutedEventArgs e)
        {
            // Edit works only on exactly one selected cell.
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
            // The dialog needs a whole day selected through the day list.
            if (lstDays.SelectedItems.Count == 1)
            {
                try
                {
                    blockButtonState();
                    // ShowDialog blocks until the dialog closes, and applyWin_Closing is then
                    // called by hand to refresh.
                    ApplyToSelect applyWin = new ApplyToSelect(selectedProfileControl, ApplyToSelect.CopyType.cpToDay);
                    applyWin.ShowDialog();
                    applyWin_Closing(null, null);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        private void applyToZone_Click(object sender, RoutedEventArgs e)
        {
            // The dialog needs a whole zone selected through the zone list.
            if (lstZone.SelectedItems.Count == 1)
            {
                try
                {
                    blockButtonState();
                    ApplyToSelect applyWin = new ApplyToSelect(selectedProfileControl, ApplyToSelect.CopyType.cpToZone);
                    applyWin.ShowDialog();
                    applyWin_Closing(null, null);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// No selection check: the dialog opens with whatever selectedProfileControl holds, even an
        /// empty list.
        /// </summary>
        private void applyToProgram_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                blockButtonState();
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
        /// Runs after the copy dialog closes. The order matters: the saved button states are put
        /// back first, then cleanSelectedItems turns edit, copy to zone and copy to day off again,
        /// so only copy to program keeps its saved state.
        /// </summary>
        private void applyWin_Closing(object sender, CancelEventArgs e)
        {
            restoreButtonState();
            // Reloads the cells listed in refreshTab so changes made by the dialog show in the
            // grid.
            updateProfiles();
            cleanSelectedItems();
            lstZone.SelectedItem = null;
            lstDays.SelectedItem = null;
        }
        #endregion

        /// <summary>
        /// Copies the grid's offsets to both header scrollers. The header scrollers push their
        /// offsets back in the handlers below; once both sides hold the same offset there is
        /// nothing left to change.
        /// </summary>
        private void scView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                dayScroller.ScrollToVerticalOffset((sender as ScrollViewer).VerticalOffset);
                zoneScroller.ScrollToHorizontalOffset((sender as ScrollViewer).HorizontalOffset);
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Vertical scrolling of the day headers moves the grid, for example during drag
        /// auto-scroll.
        /// </summary>
        private void dayScroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                scView.ScrollToVerticalOffset((sender as ScrollViewer).VerticalOffset);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Horizontal scrolling of the zone headers moves the grid.
        /// </summary>
        private void zoneScroller_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                scView.ScrollToHorizontalOffset((sender as ScrollViewer).HorizontalOffset);

            }
            catch (Exception ex)
            {
            }
        }

        //AGGIORNMENTO PROFILI
        public void updateProfiles()
        {
            // Refreshes only the cells named in refreshTab: entry i lists the zone keys changed
            // for day i.
            _profileInfo = XMLComponent.Instance.getRunningProfile();

            for (int i = 0; i < CommonResources.Instance.refreshTab.Count(); i++)
            {
                foreach (string id in CommonResources.Instance.refreshTab[i])
                {
                    // Oggetto da aggiornare
                    ProfileObject[] objToRefresh = _profileInfo.profiles[id][i];
                    // Aggiorno
                    arrayObjThermo[i + id].setNewProfile(objToRefresh);
                }
            }

            // Fires notifyChange after the refreshed cells are shown.
            _profileInfo = XMLComponent.Instance.getRunningProfile();

            if(notifyChange!=null)
                notifyChange.Invoke(this,null);
        }

        //--------------------------------------------------------
        //POPUP PER LA GESTIONE DEI PROFILI
        //--------------------------------------------------------

        /// <summary>
        /// Evento che modifica la lista profile elementi dei control selezionati
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void thermoProfCtrl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking a cell always drops the whole-row or whole-column selection of the lists.
            lstDays.SelectedIndex = -1;
            lstZone.SelectedIndex = -1;

            if (!Keyboard.IsKeyDown(Key.LeftCtrl))
            {
                // A plain click starts a new selection and disables the buttons. With left Ctrl
                // held, only the highlights are removed, so the list is kept and extended.
                cleanSelectedItems();
            }
            else
            {
                cleanSelectedItemsGraphics();
            }

            // Toggle: a Ctrl click on a selected cell removes it, and the redraw below leaves it
            // without a border. Example: select A, Ctrl-click B gives [A, B]; Ctrl-click A again
            // gives [B]. A plain click on the only selected cell first empties the list and then
            // adds it back.
            if (selectedProfileControl.Contains((ElneViaProfileControl)sender))
            {
                selectedProfileControl.Remove((ElneViaProfileControl)sender);
            }
            else
            {
                selectedProfileControl.Add((ElneViaProfileControl)sender);
            }

            foreach (var profileCtrl in selectedProfileControl)
            {
                setSelection(profileCtrl, true);
            }

            // Edit is enabled only when exactly one cell is selected.
            ButtonEnable(selectedProfileControl.Count == 1);
        }

        /// <summary>
        /// Unhighlights and forgets every selected cell, then disables edit, copy to zone and copy
        /// to day.
        /// </summary>
        private void cleanSelectedItems()
        {
            foreach (var profileCtrl in selectedProfileControl)
            {
                setSelection(profileCtrl, false);
            }

            selectedProfileControl.Clear();
            ButtonEnable(false);
        }

        /// <summary>
        /// Removes only the highlights and the list selection; selectedProfileControl keeps its
        /// entries for a Ctrl click to build on.
        /// </summary>
        private void cleanSelectedItemsGraphics()
        {
            foreach (var profileCtrl in selectedProfileControl)
            {
                setSelection(profileCtrl, false);
            }

            lstZone.SelectedItem = null;
            lstDays.SelectedItem = null;
        }

        /// <summary>
        /// Finds the cell again through the dictionary key day plus zone of the control and marks
        /// it with a 3 px border, or removes the border.
        /// </summary>
        private void setSelection(ElneViaProfileControl profile, bool selected)
        {
            if (selected)
            {
                arrayObjThermo[profile.getValueDay() + profile.getValueZone()].BorderThickness = new Thickness(3);
            }
            else
            {
                arrayObjThermo[profile.getValueDay() + profile.getValueZone()].BorderThickness = new Thickness(0);
            }
        }

        /// <summary>
        /// Writes sourceValue as the profile of the target's zone and day, stores the whole profile
        /// in XMLComponent, then redraws only that one cell.
        /// </summary>
        private void updateProfileAndRefresh(ElneViaProfileControl destThermoProfile, ProfileObject[] sourceValue)
        {
            _profileInfo.setNewDayProfile(destThermoProfile.getValueZone(), Int32.Parse(destThermoProfile.getValueDay()), sourceValue);
            XMLComponent.Instance.setProfile(_profileInfo);
            arrayObjThermo[destThermoProfile.getValueDay() + destThermoProfile.getValueZone()].setNewProfile(sourceValue);

            if (notifyChange != null)
                notifyChange.Invoke(this, null);
        }

        private void dragElement_Drop(object sender, DragEventArgs e)
        {
            // The new control is built only to obtain the type used to look up the dragged data.
            ElneViaProfileControl dragProfile = new ElneViaProfileControl();

            if (e.Data.GetDataPresent(dragProfile.GetType()))
            {
                dragProfile = (ElneViaProfileControl)e.Data.GetData(dragProfile.GetType());
                ProfileObject[] profObjSrc = dragProfile.getProfile();
                // The dragged cell's profile is copied into the cell it was dropped on.
                updateProfileAndRefresh((sender as ElneViaProfileControl), profObjSrc);
            }
            // Effects is set to None on every drop, whether or not data was copied.
            e.Effects = DragDropEffects.None;
        }

        private void dragDay_Drop(object sender, DragEventArgs e)
        {
            // Reacts only to header drags started by List_MouseMove, where the data is the
            // ListBoxItem in movedItem.
            if (movedItem != null && e.Data.GetDataPresent(movedItem.GetType()))
            {
                try
                {
                    String fromDayName = getHeaderTag(movedItem);
                    String toDayName = getHeaderTag((ListBoxItem)sender);

                    // Copies every zone of the dragged day into the target day. Any exception
                    // inside, such as from a name that resolves to -1, is swallowed.
                    copyDayToDay(getIdDayFromDayName(fromDayName), getIdDayFromDayName(toDayName));
                }
                catch (Exception ex)
                {

                }
            }
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// For each zone, copies the profile of fromDay into toDay through XMLComponent and redraws
        /// the target cell. The save is signalled once after all zones, then the snapshot is
        /// reloaded.
        /// </summary>
        private void copyDayToDay(int fromDay, int toDay)
        {
            foreach (var item in _profileInfo.profiles)
            {
                ProfileObject[] sourcevalue = item.Value[fromDay];
                XMLComponent.Instance.copyProfileObjectTo(sourcevalue, _profileInfo.getProfileKey(), toDay, item.Key, false);
                // The key is the day index written as text followed by the zone key, so it only
                // finds the cell when the dayList entry for that day is the plain number.
                arrayObjThermo[toDay + item.Key].setNewProfile(sourcevalue);
            }
            XMLComponent.Instance.notifySaveToFramework();
            _profileInfo = XMLComponent.Instance.getRunningProfile();

            if (notifyChange != null)
                notifyChange.Invoke(this, null);
        }

        /// <summary>
        /// Returns the index of the first dayOfWeek entry that compares equal to dayName, or -1
        /// when none does.
        /// </summary>
        private int getIdDayFromDayName(String dayName)
        {
            for (int i = 0; i < CommonResources.Instance.dayOfWeek.Count(); i++)
            {
                if (CommonResources.Instance.dayOfWeek[i].CompareTo(dayName) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        private void dragZone_Drop(object sender, DragEventArgs e)
        {
            // Same drag test as for days, for zone headers.
            if (movedItem != null && e.Data.GetDataPresent(movedItem.GetType()))
            {
                try
                {
                    String zoneStart = getHeaderTag(movedItem);
                    String zoneEnd = getHeaderTag((ListBoxItem)sender);

                    // Both tags are zone keys, so they are passed straight to copyZoneToZone.
                    copyZoneToZone(zoneStart, zoneEnd);
                }
                catch (Exception ex)
                {
                }
            }
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Returns the key of the first zone whose description compares equal to zoneName, or an
        /// empty string when none does.
        /// </summary>
        private String getIdZoneFromZoneName(String zoneName)
        {
            foreach (var item in _profileInfo.zoneDictionary)
            {
                if (item.Value.Desc.CompareTo(zoneName) == 0)
                {
                    return item.Key;
                }
            }
            return "";
        }

        /// <summary>
        /// For every day in dayList, copies zoneStart's profile for that day into zoneEnd through
        /// XMLComponent and redraws that cell. The save is signalled once at the end, then the
        /// snapshot is reloaded.
        /// </summary>
        private void copyZoneToZone(String zoneStart, String zoneEnd)
        {
            for (int i = 0; i < CommonResources.Instance.dayList.Count; i++)
            {
                ProfileObject[] sourcevalue = _profileInfo.profiles[zoneStart][Int32.Parse(CommonResources.Instance.dayList[i])];
                // Copies every day of zoneStart into zoneEnd for the same day. Both arguments are
                // zone keys, as returned by getHeaderTag.
                XMLComponent.Instance.copyProfileObjectTo(sourcevalue, _profileInfo.getProfileKey(), Int32.Parse(CommonResources.Instance.dayList[i]), zoneEnd, false);
                arrayObjThermo[CommonResources.Instance.dayList[i] + zoneEnd].setNewProfile(sourcevalue);
            }
            XMLComponent.Instance.notifySaveToFramework();
            _profileInfo = XMLComponent.Instance.getRunningProfile();

            if (notifyChange != null)
                notifyChange.Invoke(this, null);
        }

        void thermoProfCtrl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double click is marked handled before the edit window opens. The earlier mouse
            // down has already selected this cell.
            e.Handled = true;
            editSelectedProfile((ElneViaProfileControl)sender);
        }

        private void editSelectedProfile(ElneViaProfileControl profile)
        {
            // Buttons stay blocked while the edit window is open; thermoProfileCtrlWindow_Hide
            // restores them.
            blockButtonState();
            String zone = profile.getValueZone();

            String day = profile.getValueDay();

            // The edit window gets a new control with the editable flag set, built from the cell's
            // current profile, so the grid cell itself is not the one edited.
            ElneViaProfileControl singleEdit = new ElneViaProfileControl(profile.getProfile(), true, profile.getProgramType());

            // The edit control gets the same day, zone key and zone data as the grid cell. The
            // write-back reads them from it to find the target cell.
            singleEdit.setValues(CommonResources.Instance.setval(day, CommonResources.Instance.dayOfWeek[Int32.Parse(day)], zone, _profileInfo.zoneDictionary[zone].Desc, XMLComponent.Instance.getRunningProfile().zoneDictionary[zone]));

            //Costruzione dizionario testi
            Dictionary<ExternalWindow.strLabel, String> dicTxt = new Dictionary<ExternalWindow.strLabel, string>();

            dicTxt.Add(ExternalWindow.strLabel.btnCancelTxt, Localize.GetString("btnCaptionCancel"));
            dicTxt.Add(ExternalWindow.strLabel.supportText, Localize.GetString("lblSupportArea"));
            dicTxt.Add(ExternalWindow.strLabel.btnConfirmTxt, Localize.GetString("btnCaptionConfirm"));
            dicTxt.Add(ExternalWindow.strLabel.lblDoYouWantToCont, Localize.GetString("lblDoYouWantToCont"));
            dicTxt.Add(ExternalWindow.strLabel.lblYes, Localize.GetString("lblYes"));
            dicTxt.Add(ExternalWindow.strLabel.lblNo, Localize.GetString("lblNo"));
            dicTxt.Add(ExternalWindow.strLabel.lblConfirm, Localize.GetString("lblConfirmation"));
            dicTxt.Add(ExternalWindow.strLabel.lblCount, Localize.GetString("lblCountNumber"));
            dicTxt.Add(ExternalWindow.strLabel.lblWarning, Localize.GetString("lblCountWarning"));

            // The labels for buttons and prompts are passed in as localized strings keyed by
            // ExternalWindow.strLabel.
            thermoProfileCtrlWindow.Init(singleEdit, dicTxt);


            // Subscribed before Show, so the hide that ends this edit is caught. It is held at most
            // once, even for an edit begun while the window is open, and removed on every hide.
            thermoProfileCtrlWindow.IsVisibleChanged -= thermoProfileCtrlWindow_Hide;
            thermoProfileCtrlWindow.IsVisibleChanged += thermoProfileCtrlWindow_Hide;            

            try
            {
                CommonResources.Instance.themeParser.ApplyTheme(thermoProfileCtrlWindow);
            }
            catch (Exception ex)
            {
                // A theme failure is only logged, and the window still opens.
                CommonResources.Instance.logger.Log("Errore chiamata THEMEPARSER : " + ex);
            }

            //Titolo finestra
            String winLabel = Localize.GetString("lblZone") + ": " + _profileInfo.zoneDictionary[zone].Desc + " - " + Localize.GetString("lblDay") + ": " + CommonResources.Instance.dayOfWeek[Int32.Parse(day)];

            thermoProfileCtrlWindow.setWindowLabel(winLabel);
            // The result is not read after Show; it is written back by
            // thermoProfileCtrlWindow_Hide when the window becomes hidden.
            thermoProfileCtrlWindow.Show();

        }

        /// <summary>
        /// Runs on every visibility change of the edit window, but acts only when it becomes
        /// hidden.
        /// </summary>
        private void thermoProfileCtrlWindow_Hide(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                // The handler is added anew on every edit, so it unsubscribes itself on the
                // first hide. That stops one hide from running the write-back several times.
                thermoProfileCtrlWindow.IsVisibleChanged -= thermoProfileCtrlWindow_Hide;
                restoreButtonState();
                if ((sender as ExternalWindow).getController() != null)
                {
                    // Writes back only when the edited profile has at most 13 entries; for example
                    // 13 gives 12 <= 12 and is saved, while 14 gives 13 and the edit is dropped.
                    if (((sender as ExternalWindow).getController().getProfile().Count() - 1) <= 12)
                    {
                        // The control returned by getController supplies both the target day and
                        // zone and the new profile.
                        updateProfileAndRefresh((sender as ExternalWindow).getController(), (sender as ExternalWindow).getController().getProfile());
                    }            
                }
            }
        }
    }
}
