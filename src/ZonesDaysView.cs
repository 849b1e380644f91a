/*
 * Builds a WPF view of a weekly profile matrix. Day headers run across the top, zone headers run
 * down the side, and a scrollable grid holds one profile control per day and zone, with a bottom
 * row of edit and copy buttons. Every matrix control is stored in arrayObjThermo under the day id
 * string joined to the zone key, and all selection, refresh and copy paths find controls through
 * that key. Copies come from Ctrl+C/V, from dragging headers or controls, or from the
 * ApplyToSelect dialog; each one writes the running profile in XMLComponent, updates the affected
 * controls and raises notifyChange. The matrix scroller and the two header scrollers are kept on
 * the same offsets by their ScrollChanged handlers.
 */
using CalraVia.Controls.ThermoProfile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;



namespace CalraVia.TelveRix
{

	/// <summary>
	/// Definisce la vista principale comprendente le zone ed i giorni,
	/// contiene la tabella con il dettaglio dei profili per le varie zone, 
	/// la barra con i comandi di copia e la zona con i riferimenti ai giorni e alle zone.
	/// </summary>
	public partial class ZonesDaysView : UserControl
	{

		/// <summary>
		/// Raised with this view as sender and null arguments after updateProfiles,
		/// updateProfileAndRefresh, copyDayToDay and copyZoneToZone change profile data.
		/// </summary>
		public event NotifyChangeHandler notifyChange;

		#region members


		/// <summary>
		/// Re-read from XMLComponent at construction and after most writes. The profiles field is
		/// keyed by zone key and then indexed by day id, and zoneDictionary maps zone keys to
		/// descriptions.
		/// </summary>
		private ProfileInfo _profileInfo;

		private Grid gridTabItem;
		private CustomGrid profGrid;
		/// <summary>
		/// Current selection. Each entry has a border of 3 while selected, and the edit button is
		/// enabled only when the list holds exactly one control.
		/// </summary>
		private List<ElneViaProfileControl> selectedProfileControl = new List<ElneViaProfileControl>();
		/// <summary>
		/// Key is the dayList string followed by the zone key; day "3" with zone key "A" gives
		/// "3A". Entries are overwritten on rebuild and never removed.
		/// </summary>
		private Dictionary<string, ElneViaProfileControl> arrayObjThermo = new Dictionary<string, ElneViaProfileControl>();
		/// <summary>
		/// Replaced by a new instance on every fillProfileGrid call, so handlers attached here
		/// belong to the current matrix only.
		/// </summary>
		private ScrollViewer scView = new ScrollViewer();
		private ScrollViewer zoneScroller = new ScrollViewer();
		private ScrollViewer dayScroller = new ScrollViewer();
		private ListBox lstZone = new ListBox();
		private ListBox lstDays = new ListBox();
		private Button editBtn = new Button();
		private Button copyToZoneBtn = new Button();
		private Button copyToDayBtn = new Button();
		private Button copyToProgramBtn = new Button();
		private ExternalWindow thermoProfileCtrlWindow;
		private Grid _gridFillProfile;
		private UIElement _profileGrid;
		/// <summary>
		/// Snapshot of IsEnabled for edit, zone copy, day copy and program copy, in that order,
		/// taken by blockButtonState and reapplied by restoreButtonState.
		/// </summary>
		private bool[] buttonOldState = new bool[4];

		/// <summary>
		/// Header item being dragged; the day and zone drop handlers read its tag as the copy
		/// source.
		/// </summary>
		private ListBoxItem movedItem;
		/// <summary>
		/// Mouse-down position in window coordinates (GetPosition(null)), compared in
		/// List_MouseMove against the drag threshold.
		/// </summary>
		private Point startPoint = new Point();
		#endregion
		/// <summary>
		/// Costruttore della vista principale
		/// </summary>
		/// <param name="theExternalWindow">istanza del controller del profilo</param>
		public ZonesDaysView( ExternalWindow theExternalWindow )
		{
			// Kept for editSelectedProfile, which loads an editor into this window and shows it.
			thermoProfileCtrlWindow = theExternalWindow;
			InitializeComponent();
			// The profile must be read before fillSelectedTab, which builds nothing when the
			// profile has no entries.
			_profileInfo = XMLComponent.Instance.getRunningProfile();
			fillSelectedTab();

			// Disables edit, zone copy and day copy; the program copy button is left enabled.
			ButtonEnable(false);
		}

		/// <summary>
		/// restituisce il riferimento alla vista
		/// </summary>
		public UIElement getUiEl()
		{
			// Stays null when the running profile had no profiles at construction.
			return gridTabItem;
		}


		
		/// <summary>
		/// Aggiunge i controlli grafici alla vista principale
		/// </summary>
		private void fillSelectedTab()
		{

			// Returning here leaves gridTabItem and _gridFillProfile unset.
			if( _profileInfo.profiles.Count == 0 )
				return;
			double larghezza = 160;
			double altezza = 30;
			gridTabItem = new Grid();
			gridTabItem.Tag = "WPFCanvas/radGridView";
			// Row 0 takes the remaining height for headers and matrix; row 1 is a fixed 30-pixel
			// button bar.
			RowDefinition rigaSwitch = new RowDefinition();
			RowDefinition rigaMenu = new RowDefinition();
			rigaMenu.Height = new GridLength( altezza, GridUnitType.Pixel );
			gridTabItem.RowDefinitions.Add( rigaSwitch );
			gridTabItem.RowDefinitions.Add( rigaMenu );

			StackPanel menuCopy = new StackPanel();
			menuCopy.Orientation = Orientation.Horizontal;

			// Buttons are added in the same order as the buttonOldState indices 0 to 3.
			editBtn.Width = larghezza;
			editBtn.Content = Localize.GetString( "edit" );
			menuCopy.Children.Add( editBtn );
			editBtn.Click += applyEdit_Click;

			copyToZoneBtn.Width = larghezza;
			copyToZoneBtn.Content = Localize.GetString( "cpToZone" );
			menuCopy.Children.Add( copyToZoneBtn );
			copyToZoneBtn.Click += applyToZone_Click;

			copyToDayBtn.Width = larghezza;
			copyToDayBtn.Content = Localize.GetString( "cpToDay" );
			menuCopy.Children.Add( copyToDayBtn );
			copyToDayBtn.Click += applyToDay_Click;

			copyToProgramBtn.Width = larghezza;
			copyToProgramBtn.Content = Localize.GetString( "cpToProg" );

			menuCopy.Children.Add( copyToProgramBtn );
			copyToProgramBtn.Click += applyToProgram_Click;

			menuCopy.SetValue( Grid.ColumnProperty, 0 );
			menuCopy.SetValue( Grid.RowProperty, 1 );
			gridTabItem.Children.Add( menuCopy );

			// A 2x2 layout. The 150x50 top-left cell stays empty, day headers go top-right, zone
			// headers go bottom-left, and the matrix goes bottom-right.
			_gridFillProfile = new Grid();
			_gridFillProfile.SetValue( System.Windows.Controls.Grid.ColumnProperty, 0 );
			_gridFillProfile.SetValue( System.Windows.Controls.Grid.RowProperty, 0 );
			RowDefinition riga_zero = new RowDefinition();
			riga_zero.Height = new GridLength( 50 );
			_gridFillProfile.RowDefinitions.Add( riga_zero );
			_gridFillProfile.RowDefinitions.Add( new RowDefinition() );
			ColumnDefinition colonna_zero = new ColumnDefinition();
			colonna_zero.Width = new GridLength( 150 );
			_gridFillProfile.ColumnDefinitions.Add( colonna_zero );
			_gridFillProfile.ColumnDefinitions.Add( new ColumnDefinition() );



			// A horizontal WrapPanel lays the day header items side by side, so each header sits
			// over one 300-pixel matrix column.
			FrameworkElementFactory gf = new FrameworkElementFactory( typeof( WrapPanel ) );
			gf.SetValue( WrapPanel.OrientationProperty, Orientation.Horizontal );

			
			lstDays.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
			lstDays.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			lstDays.SelectionMode = System.Windows.Controls.SelectionMode.Single;
			lstDays.Focusable = false;
			lstDays.ItemsPanel = new ItemsPanelTemplate( gf );

			lstDays.SelectionChanged += lstDays_SelectionChanged;
			lstDays.AllowDrop = true;


			dayScroller.ScrollChanged += dayScroller_ScrollChanged;
			// Both header scrollbars are hidden, so the header strips move only when
			// scView_ScrollChanged or DragOverUpdateViewZoneDay sets their offsets.
			dayScroller.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
			dayScroller.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;

			dayScroller.Content = lstDays;
			dayScroller.SetValue( System.Windows.Controls.Grid.RowProperty, 0 );
			dayScroller.SetValue( System.Windows.Controls.Grid.ColumnProperty, 0 );
			// Ctrl+C/V on the day strip copies a whole day; see dayScrlCtrlCV_KeyDown.
			dayScroller.KeyDown += dayScrlCtrlCV_KeyDown;


			//Aggiungo eventi per gestire copia e incolla...
			Grid griddayscroll = new Grid();

			ColumnDefinition g1_r1 = new ColumnDefinition();


			ColumnDefinition g1_r2 = new ColumnDefinition();
			// Adds a fixed 16-pixel column to the right of the day header strip.
			g1_r2.Width = new GridLength( 16, GridUnitType.Pixel );

			griddayscroll.ColumnDefinitions.Add( g1_r1 );
			griddayscroll.ColumnDefinitions.Add( g1_r2 );
			griddayscroll.Children.Add( dayScroller );
			griddayscroll.SetValue( Grid.RowProperty, 0 );
			griddayscroll.SetValue( Grid.ColumnProperty, 1 );
			_gridFillProfile.Children.Add( griddayscroll );

			lstZone.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
			lstZone.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
			lstZone.SelectionMode = System.Windows.Controls.SelectionMode.Single;
			lstZone.Focusable = false;


			lstZone.SelectionChanged += lstZone_SelectionChanged;
			lstZone.AllowDrop = true;



			zoneScroller.ScrollChanged += zoneScroller_ScrollChanged;
			zoneScroller.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;
			zoneScroller.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Hidden;

			zoneScroller.Content = lstZone;
			zoneScroller.SetValue( System.Windows.Controls.Grid.RowProperty, 0 );
			zoneScroller.SetValue( System.Windows.Controls.Grid.ColumnProperty, 0 );
			zoneScroller.KeyDown += zoneScrlCtrlCV_KeyDown;

			Grid gridzonescroll = new Grid();
			RowDefinition r1 = new RowDefinition();
			RowDefinition r2 = new RowDefinition();
			// Adds a fixed 13-pixel row below the zone header strip.
			r2.Height = new GridLength( 13, GridUnitType.Pixel );
			gridzonescroll.RowDefinitions.Add( r1 );
			gridzonescroll.RowDefinitions.Add( r2 );
			gridzonescroll.Children.Add( zoneScroller );
			gridzonescroll.SetValue( Grid.RowProperty, 1 );
			gridzonescroll.SetValue( Grid.ColumnProperty, 0 );

			_gridFillProfile.Children.Add( gridzonescroll );

			// Besides returning the matrix scroller, fillProfileGrid appends the header items to
			// lstDays and lstZone.
			_profileGrid = fillProfileGrid();
			_profileGrid.SetValue( System.Windows.Controls.Grid.ColumnProperty, 1 );
			_profileGrid.SetValue( System.Windows.Controls.Grid.RowProperty, 1 );
			_gridFillProfile.Children.Add( _profileGrid );
			gridTabItem.Children.Add( _gridFillProfile );
		}




		/// <summary>
		/// Metodo utilizzato per aggiornare la tabella dei profili
		/// </summary>
		public void updateFillProfileGrid()
		{
			// The profile is re-read before rebuilding so the new grid reflects zones and profiles
			// changed elsewhere.
			_profileInfo = XMLComponent.Instance.getRunningProfile();
			// This replaces the profile grid and the day and zone list items added by
			// fillProfileGrid. arrayObjThermo keeps its entries, which are overwritten only for
			// keys that are rebuilt.
			_gridFillProfile.Children.Remove( _profileGrid );
			// The lists must be cleared first because fillProfileGrid only appends items; without
			// this every header would appear twice.
			lstDays.Items.Clear();
			lstZone.Items.Clear();
			_profileGrid = fillProfileGrid();
			_profileGrid.SetValue( System.Windows.Controls.Grid.ColumnProperty, 1 );
			_profileGrid.SetValue( System.Windows.Controls.Grid.RowProperty, 1 );
			_gridFillProfile.Children.Add( _profileGrid );
		}


		/// <summary>
		/// Aggiunge il contenuto alla tabulazione dei profili
		/// </summary>
		private UIElement fillProfileGrid()
		{
			scView = new ScrollViewer();
			scView.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
			scView.HorizontalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
			scView.Background = System.Windows.Media.Brushes.White;

			//Griglia principale
			profGrid = new CustomGrid();
			profGrid.ShowGridLines = false;
			// Dragging over the matrix auto-scrolls the header strips, and through them the
			// matrix.
			profGrid.DragOver += DragOverUpdateViewZoneDay;


			//Riempio prima riga (giorni)
			int totaleColonne = 0;
			int larghezzaColonna = 300;
			int altezzaRiga = 45;
			// Each dayList entry is parsed as an index into dayOfWeek. The header shows that name
			// and also uses it as its tag, so getIdDayFromDayName can map a header back to the
			// index.
			foreach( string day in CommonResources.Instance.dayList )
			{

				totaleColonne++;
				//prima colonna e prima riga
				ColumnDefinition colDef = new ColumnDefinition();
				colDef.Width = new GridLength( larghezzaColonna );
				profGrid.ColumnDefinitions.Add( colDef );

				ListBoxItem itemDay = new ListBoxItem();
				itemDay.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
				itemDay.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
				itemDay.VerticalAlignment = VerticalAlignment.Stretch;
				itemDay.VerticalContentAlignment = VerticalAlignment.Stretch;
				itemDay.Width = larghezzaColonna;
				itemDay.Height = altezzaRiga;

				TextBlock testo = new TextBlock();
				testo.Text = CommonResources.Instance.dayOfWeek[int.Parse( day )];
				testo.Tag = testo.Text;
				testo.SetValue( System.Windows.Controls.Grid.ColumnProperty, 0 );
				testo.VerticalAlignment = VerticalAlignment.Center;
				testo.HorizontalAlignment = HorizontalAlignment.Center;

				Rectangle drect = new Rectangle();
				drect.SetValue( System.Windows.Controls.Grid.RowProperty, 0 );
				drect.SetValue( System.Windows.Controls.Grid.ColumnProperty, 0 );
				drect.Margin = new Thickness( 0, 0, 1, 0 );
				drect.VerticalAlignment = VerticalAlignment.Center;
				drect.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
				// The last column gets no stroke, so only the separators between days are drawn.
				if( totaleColonne != CommonResources.Instance.dayList.Count )
					drect.Stroke = new SolidColorBrush( Colors.DarkGray );
				drect.StrokeThickness = 2;
				drect.Height = 50;

				Grid dg = new Grid();
				dg.Children.Add( testo );
				dg.Children.Add( drect );
				itemDay.Content = dg;
				itemDay.PreviewMouseLeftButtonDown += List_PreviewMouseLeftButtonDown;
				itemDay.PreviewMouseMove += List_MouseMove;
				itemDay.Drop += dragDay_Drop;

				lstDays.Items.Add( itemDay );
			}

			// Removing the handler before adding it keeps rebuilds from stacking handlers on these
			// long-lived lists.
			lstDays.DragOver -= DragOverUpdateViewZoneDay;
			lstDays.DragOver += DragOverUpdateViewZoneDay;
			lstDays.Tag = "WPFCanvas/dayZoneItem";

			//Riempio prima colonna (zone)
			int altezzadefault = 84;


			//Riempio profilazioni
			int numZona = 0;

			// Zone headers follow the enumeration order of zoneDictionary, at 84 pixels per row.
			// The text shows Desc, but the tag holds the zone key, so getHeaderTag returns the key
			// directly.
			foreach( var key in _profileInfo.zoneDictionary )
			{

				numZona++;
				RowDefinition rowDef = new RowDefinition();
				rowDef.Height = new GridLength( altezzadefault, GridUnitType.Pixel );
				profGrid.RowDefinitions.Add( rowDef );

				ListBoxItem itemZone = new ListBoxItem();
				itemZone.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
				itemZone.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
				itemZone.VerticalAlignment = VerticalAlignment.Stretch;
				itemZone.VerticalContentAlignment = VerticalAlignment.Stretch;
				itemZone.Height = altezzadefault;

				TextBlock testo = new TextBlock();
				testo.Text = key.Value.Desc;
				testo.Tag = key.Key;
				testo.SetValue( System.Windows.Controls.Grid.ColumnProperty, 0 );
				testo.VerticalAlignment = VerticalAlignment.Center;
				testo.HorizontalAlignment = HorizontalAlignment.Center;

				Rectangle zrect = new Rectangle();
				zrect.SetValue( System.Windows.Controls.Grid.RowProperty, 0 );
				zrect.SetValue( System.Windows.Controls.Grid.ColumnProperty, 0 );
				zrect.Margin = new Thickness( 0, 0, 0, 1 );
				zrect.VerticalAlignment = VerticalAlignment.Bottom;
				zrect.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
				// The last zone row gets no bottom stroke.
				if( numZona != _profileInfo.zoneDictionary.Count )
					zrect.Stroke = new SolidColorBrush( Colors.DarkGray );
				zrect.StrokeThickness = 2;

				Grid zg = new Grid();
				zg.Children.Add( testo );
				zg.Children.Add( zrect );
				itemZone.Content = zg;
				itemZone.PreviewMouseLeftButtonDown += List_PreviewMouseLeftButtonDown;
				itemZone.PreviewMouseMove += List_MouseMove;
				itemZone.Drop += dragZone_Drop;
				lstZone.Items.Add( itemZone );
			}

			lstZone.DragOver -= DragOverUpdateViewZoneDay;
			lstZone.DragOver += DragOverUpdateViewZoneDay;
			lstZone.Tag = "WPFCanvas/dayZoneItem";

			//Selezioni




			int row = 0;
			int column = 0;
			// Each dayList entry becomes one column. Rows follow the enumeration order of
			// profiles, while the headers follow zoneDictionary.
			foreach( string day in CommonResources.Instance.dayList )
			{
				int numero = 0;
				row = 0;
				foreach( var dictionary in _profileInfo.profiles )
				{
					// This is the profile array for this zone on this day id; the control displays
					// it.
					ProfileObject[] pr = dictionary.Value[int.Parse( day )];
					ElneViaProfileControl ctrl = new ElneViaProfileControl( pr, false, _profileInfo.programType );
					// 80 tall inside the 84-pixel row, and 294 wide inside the 300-pixel column,
					// with a margin of 2 on every side.
					ctrl.Height = 80;
					ctrl.Width = larghezzaColonna - 6;
					ctrl.Tag = "WPFCanvas/WPFSelectedItem";
					string controlKey = day + dictionary.Key;
					// The indexer is used instead of Add so a rebuild replaces any control already
					// stored under the same key.
					arrayObjThermo[controlKey] = ctrl;
					ctrl.MouseDown += thermoProfCtrl_MouseDown;
					ctrl.setValues( CommonResources.Instance.setval( day, CommonResources.Instance.dayOfWeek[int.Parse( day )], dictionary.Key, _profileInfo.zoneDictionary[dictionary.Key].Desc, XMLComponent.Instance.getRunningProfile().zoneDictionary[dictionary.Key] ) );
					ctrl.SetValue( System.Windows.Controls.Grid.ColumnProperty, column );
					ctrl.SetValue( System.Windows.Controls.Grid.RowProperty, row );
					ctrl.Margin = new Thickness( 2, 2, 2, 2 );
					ctrl.AllowDrop = true;
					new DragDropHandler( ctrl );
					ctrl.Drop += dragElement_Drop;
					// A double click opens the single-profile editor; see
					// thermoProfCtrl_MouseDoubleClick.
					ctrl.MouseDoubleClick += thermoProfCtrl_MouseDoubleClick;
					profGrid.Children.Add( ctrl );
					row++;
				}
				column++;
			}

			scView.KeyDown += scView_KeyDown;
			scView.Content = profGrid;
			scView.ScrollChanged += scView_ScrollChanged;
			return scView;
		}

		/// <summary>
		/// Only the edit button follows the flag. Zone and day copy are always disabled here, and
		/// program copy is left unchanged.
		/// </summary>
		private void ButtonEnable( bool flag )
		{
			editBtn.SetValue( System.Windows.Controls.Button.IsEnabledProperty, flag );
			copyToZoneBtn.SetValue( System.Windows.Controls.Button.IsEnabledProperty, false );
			copyToDayBtn.SetValue( System.Windows.Controls.Button.IsEnabledProperty, false );
		}

		private void memButtonState()
		{

			buttonOldState[0] = editBtn.IsEnabled;
			buttonOldState[1] = copyToZoneBtn.IsEnabled;
			buttonOldState[2] = copyToDayBtn.IsEnabled;
			buttonOldState[3] = copyToProgramBtn.IsEnabled;

		}

		/// <summary>
		/// The snapshot is taken before everything is disabled; in the reverse order,
		/// restoreButtonState would bring back all-false.
		/// </summary>
		private void blockButtonState()
		{
			memButtonState();
			bool[] blocked = new bool[4];
			setMemButtonState( blocked );

		}

		/// <summary>
		/// Reapplies the last snapshot, so a second call without a new block restores the same
		/// states.
		/// </summary>
		private void restoreButtonState()
		{
			setMemButtonState( buttonOldState );

		}

		/// <summary>
		/// Arrays that do not have exactly four entries are ignored, one entry per button from editBtn
		/// to copyToProgramBtn.
		/// </summary>
		private void setMemButtonState( bool[] array )
		{
			if( array.Count() != 4 )
				return;

			editBtn.SetValue( System.Windows.Controls.Button.IsEnabledProperty, array[0] );
			copyToZoneBtn.SetValue( System.Windows.Controls.Button.IsEnabledProperty, array[1] );
			copyToDayBtn.SetValue( System.Windows.Controls.Button.IsEnabledProperty, array[2] );
			copyToProgramBtn.SetValue( System.Windows.Controls.Button.IsEnabledProperty, array[3] );
		}



		/// <summary>
		/// Clearing the zone selection fires lstZone_SelectionChanged, which clears any zone-row
		/// selection before this handler selects a column.
		/// </summary>
		private void lstDays_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			lstZone.SelectedIndex = -1;
			// Realigns the day strip with the matrix's current horizontal offset.
			dayScroller.ScrollToHorizontalOffset( scView.HorizontalOffset );
			cleanSelectedItems();
			selectedProfileControl.Clear();
			if( (sender as ListBox).SelectedItems.Count > 0 )
			{
				//non cancella nulla!
				string current = getIdDayFromDayName( getHeaderTag( (sender as ListBox).SelectedItems[0] as ListBoxItem ) ).ToString();
				foreach( var dictionary in _profileInfo.profiles )
				{
					selectedProfileControl.Add( arrayObjThermo[current + dictionary.Key] );
				}
				foreach( ElneViaProfileControl ctrl in selectedProfileControl )
				{
					setSelection( ctrl, true );
				}
				//abilito solo applica a giorno
				editBtn.IsEnabled = false;
				copyToZoneBtn.IsEnabled = false;
				copyToDayBtn.IsEnabled = true;
			}
		}

		private void lstZone_SelectionChanged( object sender, SelectionChangedEventArgs e )
		{
			// Clearing the day selection fires lstDays_SelectionChanged, whose cleanup runs before
			// the row is selected here.
			lstDays.SelectedIndex = -1;
			cleanSelectedItems();
			if( (sender as ListBox).SelectedItems.Count > 0 )
			{

				 //non cancella nulla!
				 string current = getHeaderTag( (sender as ListBox).SelectedItems[0] as ListBoxItem );
				 for( int dayIdx = 0; dayIdx < CommonResources.Instance.dayList.Count; dayIdx++ )
				 {
					 selectedProfileControl.Add( arrayObjThermo[CommonResources.Instance.dayList[dayIdx] + current] );
				 }
				foreach( ElneViaProfileControl ctrl in selectedProfileControl )
				{
					setSelection( ctrl, true );
				}
				//abilito solo applica a zona
				editBtn.IsEnabled = false;
				copyToZoneBtn.IsEnabled = true;
				copyToDayBtn.IsEnabled = false;
			}
		}

		private void List_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
		{
			startPoint = e.GetPosition( null );
		}

		private void List_MouseMove( object sender, MouseEventArgs e )
		{
			Point point = e.GetPosition( null );
			Vector diff = startPoint - point;

			// Either axis past the system drag threshold starts a drag.
			if( e.LeftButton == MouseButtonState.Pressed && (Math.Abs( diff.X ) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs( diff.Y ) > SystemParameters.MinimumVerticalDragDistance) )
			{
				if( sender is ListBoxItem )
				{
					ListBoxItem myListBoxItem = sender as ListBoxItem;
					movedItem = myListBoxItem;
					// The ListBoxItem itself is the drag data. The drop handlers check only that
					// the data type matches and then use movedItem as the source.
					DragDrop.DoDragDrop( myListBoxItem, myListBoxItem, DragDropEffects.Move );
				}
			}
		}


		/// <summary>
		/// Walks up the visual tree from current, including current itself, and returns the first T
		/// found, or null if the root is reached.
		/// </summary>
		private static T FindAnchestor<T>( DependencyObject current ) where T : DependencyObject
		{
			do
			{
				if( current is T )
				{
					return (T) current;
				}
				current = VisualTreeHelper.GetParent( current );
			}
			while( current != null );
			return null;
		}

		/// <summary>
		/// Clears the sender's selection when it is a ListBox; any exception is ignored, and the
		/// profile selection is cleared either way.
		/// </summary>
		private void Scroller_LostFocus( object sender, RoutedEventArgs e )
		{
			try
			{
				(sender as ListBox).SelectedIndex = -1;
			}
			catch( Exception exp )
			{
			}
			cleanSelectedItems();
		}
		/// <summary>
		/// Auto-scrolls while dragging near the edges. x and y are in matrix content coordinates,
		/// so subtracting the scroller offset gives the distance from the visible edge. Example:
		/// offset 600, viewport 900, x 1470 leaves 30 px to the right edge, which is under 40, so
		/// the strip moves to 800. Moving a header strip also moves the matrix through its
		/// ScrollChanged handler.
		/// </summary>
		private void DragOverUpdateViewZoneDay( object sender, DragEventArgs e )
		{
			double x_potenziadall_inizio = 40;
			double y_potenziadall_inizio = 40;
			double y, x;
			Point point = e.GetPosition( profGrid );
			y = point.Y;
			x = e.GetPosition( profGrid ).X;

			double XScroll = 200;
			double YScroll = 200;

			if( x_potenziadall_inizio > x - dayScroller.HorizontalOffset )
			{
				dayScroller.ScrollToHorizontalOffset( dayScroller.HorizontalOffset - XScroll );
			}
			else
				if( x_potenziadall_inizio > dayScroller.HorizontalOffset + dayScroller.ViewportWidth - x )
				{
					dayScroller.ScrollToHorizontalOffset( dayScroller.HorizontalOffset + XScroll );
				}

			//Y
			if( y_potenziadall_inizio > y - zoneScroller.VerticalOffset )
			{
				zoneScroller.ScrollToVerticalOffset( zoneScroller.VerticalOffset - YScroll );
			}
			else
				if( y_potenziadall_inizio > zoneScroller.VerticalOffset + zoneScroller.ViewportHeight - y )
				{
					zoneScroller.ScrollToVerticalOffset( zoneScroller.VerticalOffset + YScroll );
				}

		}

		private void scView_KeyDown( object sender, KeyEventArgs e )
		{
			// Key state is read from Keyboard rather than from e.Key, and only Left Ctrl counts.
			if( Keyboard.IsKeyDown( Key.C ) && Keyboard.IsKeyDown( Key.LeftCtrl ) )
			{
				if( selectedProfileControl.Count == 1 )
				{
					// Stores a reference to the control, not its data, so a later paste copies
					// whatever profile that control holds at paste time.
					CommonResources.Instance.thermoProfileCtrlC = selectedProfileControl[0];
				}
				else
					CommonResources.Instance.thermoProfileCtrlC = null;
			}

			if( Keyboard.IsKeyDown( Key.V ) && Keyboard.IsKeyDown( Key.LeftCtrl ) )
			{
				// Paste needs exactly one selected target and a stored source; otherwise nothing
				// happens.
				if( selectedProfileControl.Count == 1 && CommonResources.Instance.thermoProfileCtrlC != null )
				{
					updateProfileAndRefresh( selectedProfileControl[0], CommonResources.Instance.thermoProfileCtrlC.getProfile() );
				}
			}

		}

		private void zoneScrlCtrlCV_KeyDown( object sender, KeyEventArgs e )
		{
			if( Keyboard.IsKeyDown( Key.C ) && Keyboard.IsKeyDown( Key.LeftCtrl ) )
			{
				if( lstZone.SelectedIndex != -1 )
				{
					// Stores the header item; the paste reads the zone keys from the tags of the
					// stored and the selected items.
					CommonResources.Instance.zoneCtrlC = lstZone.SelectedItem as ListBoxItem;
				}
				else
					CommonResources.Instance.zoneCtrlC = null;
			}

			if( Keyboard.IsKeyDown( Key.V ) && Keyboard.IsKeyDown( Key.LeftCtrl ) )
			{
				if( lstZone.SelectedIndex != -1 && CommonResources.Instance.zoneCtrlC != null )
				{
					string fromZone = getHeaderTag( CommonResources.Instance.zoneCtrlC );
					string toZone = getHeaderTag( lstZone.SelectedItem as ListBoxItem );
					copyZoneToZone( fromZone, toZone );
				}
			}
			

		}


		private void dayScrlCtrlCV_KeyDown( object sender, KeyEventArgs e )
		{
			if( Keyboard.IsKeyDown( Key.C ) && Keyboard.IsKeyDown( Key.LeftCtrl ) )
			{
				if( lstDays.SelectedIndex != -1 )
				{
					CommonResources.Instance.dayCtrlC = lstDays.SelectedItem as ListBoxItem;
				}
				else
					CommonResources.Instance.dayCtrlC = null;
			}


			if( Keyboard.IsKeyDown( Key.V ) && Keyboard.IsKeyDown( Key.LeftCtrl ) )
			{
				if( lstDays.SelectedIndex != -1 && CommonResources.Instance.dayCtrlC != null )
				{
					// Day header tags are names, so both are turned into day indices before the
					// copy.
					string fromDay = getHeaderTag( CommonResources.Instance.dayCtrlC );
					string toDay = getHeaderTag( lstDays.SelectedItem as ListBoxItem );
					copyDayToDay( getIdDayFromDayName( fromDay ), getIdDayFromDayName( toDay ) );
				}
			}
		}



		private void applyEdit_Click( object sender, RoutedEventArgs e )
		{
			// Edit acts only when exactly one matrix control is selected.
			if( selectedProfileControl.Count == 1 )
			{
				try
				{
					editSelectedProfile( selectedProfileControl[0] );
				}
				catch( System.Exception )
				{
					throw;
				}
			}
		}

		private void applyToDay_Click( object sender, RoutedEventArgs e )
		{
			// Needs exactly one day header selected; selectedProfileControl then holds that day's
			// column and is handed to the dialog.
			if( lstDays.SelectedItems.Count == 1 )
			{
				try
				{
					blockButtonState();
					ApplyToSelect applyWin = new ApplyToSelect( selectedProfileControl, ApplyToSelect.CopyType.cpToDay );
					
					// ShowDialog blocks until the dialog closes, so the cleanup below runs
					// directly afterwards rather than from a Closing event.
					applyWin.ShowDialog();
					applyWin_Closing( null, null );
				}
				catch( System.Exception )
				{
					throw;
				}
			}
		}

		private void applyToZone_Click( object sender, RoutedEventArgs e )
		{
			// Needs exactly one zone header selected; selectedProfileControl then holds that
			// zone's row.
			if( lstZone.SelectedItems.Count == 1 )
			{
				try
				{
					blockButtonState();
					ApplyToSelect applyWin = new ApplyToSelect( selectedProfileControl, ApplyToSelect.CopyType.cpToZone );
					
					applyWin.ShowDialog();
					applyWin_Closing( null, null );
				}
				catch( System.Exception )
				{
					throw;
				}
			}
		}

		private void applyToProgram_Click( object sender, RoutedEventArgs e )
		{
			try
			{
				blockButtonState();
				// Unlike the day and zone variants, there is no selection check; the current list,
				// which may be empty, is passed as it stands.
				ApplyToSelect applyWin = new ApplyToSelect( selectedProfileControl, ApplyToSelect.CopyType.cpToProgram );
				
				applyWin.ShowDialog();
				applyWin_Closing( null, null );
			}
			catch( System.Exception )
			{
				throw;
			}
		}


		/// <summary>
		/// Restores the buttons, then reloads the controls named in refreshTab. cleanSelectedItems
		/// then runs ButtonEnable(false), which overrides the edit, zone and day states just
		/// restored. Clearing the header selections fires their handlers, which find no selection.
		/// </summary>
		private void applyWin_Closing( object sender, System.ComponentModel.CancelEventArgs e )
		{
			restoreButtonState();
			updateProfiles();
			cleanSelectedItems();
			lstDays.SelectedItem = null;
			lstZone.SelectedItem = null;
		}
		private void scView_ScrollChanged( object sender, ScrollChangedEventArgs e )
		{
			try
			{
				// The matrix drives both header strips, which scroll in turn drives the matrix
				// back; an exception, for example from a sender that is not a ScrollViewer, is
				// ignored.
				dayScroller.ScrollToHorizontalOffset( (sender as ScrollViewer).HorizontalOffset );
				zoneScroller.ScrollToVerticalOffset( (sender as ScrollViewer).VerticalOffset );
			}
			catch( Exception el )
			{
			}

		}

		private void dayScroller_ScrollChanged( object sender, ScrollChangedEventArgs e )
		{
			try
			{
				// The day strip drives only the matrix's horizontal offset.
				scView.ScrollToHorizontalOffset( (sender as ScrollViewer).HorizontalOffset );
			}
			catch( Exception el )
			{
			}

		}

		private void zoneScroller_ScrollChanged( object sender, ScrollChangedEventArgs e )
		{
			try
			{
				// The zone strip drives only the matrix's vertical offset.
				scView.ScrollToVerticalOffset( (sender as ScrollViewer).VerticalOffset );
			}
			catch( Exception el )
			{
			}
		}
		/// <summary>
		/// Aggiorna i nuovi profili provenienti dall'esterno (framework)
		/// </summary>
		public void updateProfiles()
		{

			_profileInfo = XMLComponent.Instance.getRunningProfile();
			// A refreshTab position is used both as the day index into profiles and as the key
			// prefix, so it must equal the day id. Position 2 with zone "A" updates key "2A".
			for( int dayIdx = 0; dayIdx < CommonResources.Instance.refreshTab.Count(); dayIdx++ )
			{

				foreach( string zone in CommonResources.Instance.refreshTab[dayIdx] )
				{
					ProfileObject[] dayProfile = _profileInfo.profiles[zone][dayIdx];
					arrayObjThermo[dayIdx + zone].setNewProfile( dayProfile );
				}
			}
			_profileInfo = XMLComponent.Instance.getRunningProfile();

			// Listeners are told after the controls are updated.
			if( notifyChange != null )
				notifyChange( this, null );
		}

		private void updateProfileAndRefresh( ElneViaProfileControl destThermoProfile, ProfileObject[] sourceValue )
		{
			// Writes into the local profile, pushes the whole profile through setProfile, and then
			// updates the displayed control under its day and zone key.
			_profileInfo.setNewDayProfile( destThermoProfile.getValueZone(), int.Parse( destThermoProfile.getValueDay() ), sourceValue );
			XMLComponent.Instance.setProfile( _profileInfo );
			arrayObjThermo[destThermoProfile.getValueDay() + destThermoProfile.getValueZone()].setNewProfile( sourceValue );
			if( notifyChange != null )
				notifyChange( this, null );
		}

		//all events
		private void thermoProfCtrl_MouseDown( object sender, MouseButtonEventArgs e )
		{
			// Resetting the header selections fires their handlers. A column or row picked through
			// a header is therefore cleared even with Ctrl held.
			lstDays.SelectedIndex = -1;
			lstZone.SelectedIndex = -1;
			// Without Left Ctrl the list is emptied, so the clicked control always becomes the
			// only selection. With Ctrl only the borders are reset and the clicked control is
			// toggled in or out.
			if( !Keyboard.IsKeyDown( Key.LeftCtrl ) )
			{
				cleanSelectedItems();
			}
			else
			{
				cleanSelectedItemsGraphics();
			}
			if( selectedProfileControl.Contains( (ElneViaProfileControl) sender ) )
			{
				selectedProfileControl.Remove( (ElneViaProfileControl) sender );
			}
			else
			{
				selectedProfileControl.Add( (ElneViaProfileControl) sender );
			}

			foreach( ElneViaProfileControl ctrl in selectedProfileControl )
			{
				setSelection( ctrl, true );
			}
			// Edit is enabled only for a single selection; zone and day copy are disabled in both
			// cases.
			ButtonEnable( selectedProfileControl.Count == 1 );
		}

		private void cleanSelectedItems()
		{
			foreach( ElneViaProfileControl ctrl in selectedProfileControl )
			{
				setSelection( ctrl, false );
			}
			selectedProfileControl.Clear();
			// Clearing the selection always disables edit, zone copy and day copy.
			ButtonEnable( false );
		}
		/// <summary>
		/// Clears borders but keeps the list, so a Ctrl+click can toggle an item and repaint the
		/// rest.
		/// </summary>
		private void cleanSelectedItemsGraphics()
		{
			foreach( ElneViaProfileControl ctrl in selectedProfileControl )
			{
				setSelection( ctrl, false );
			}
		}

		private void setSelection( ElneViaProfileControl profile, bool selected )
		{
			if( selected )
			{
				// The border is set on the control registered under the key built from the
				// control's own day and zone, not on the passed object directly.
				arrayObjThermo[profile.getValueDay() + profile.getValueZone()].BorderThickness = new Thickness( 3 );
			}
			else
				arrayObjThermo[profile.getValueDay() + profile.getValueZone()].BorderThickness = new Thickness( 0 );
		}

		private void dragElement_Drop( object sender, DragEventArgs e )
		{
			// This instance only supplies the type for the data lookup; it is replaced by the
			// dragged control when one is present.
			ElneViaProfileControl fromThermoProfile = new ElneViaProfileControl();
			if( e.Data.GetDataPresent( fromThermoProfile.GetType() ) )
			{
				fromThermoProfile = (ElneViaProfileControl) e.Data.GetData( fromThermoProfile.GetType() );
				ProfileObject[] objs = fromThermoProfile.getProfile();
				// The target control takes the source's current profile, which is written to the
				// running profile and then announced.
				updateProfileAndRefresh( (ElneViaProfileControl) sender, objs );

			}
			// Effects is set to None whether or not anything was copied.
			e.Effects = DragDropEffects.None;
		}

		private void dragDay_Drop( object sender, DragEventArgs e )
		{
			// Works only while movedItem is set by a header drag. The source is read from
			// movedItem, not from e.Data.
			if( movedItem != null && e.Data.GetDataPresent( movedItem.GetType() ) )
			{
				try
				{
					string fromDay = getHeaderTag( movedItem );
					string toDay = getHeaderTag( sender as ListBoxItem );
					// A zone header dropped here has a tag that is not a day name, so its index is
					// -1; any exception from the copy is ignored.
					copyDayToDay( getIdDayFromDayName( fromDay ), getIdDayFromDayName( toDay ) );
				}
				catch( Exception el )
				{
				}

			}
			e.Effects = DragDropEffects.None;
		}

		private void dragZone_Drop( object sender, DragEventArgs e )
		{
			if( movedItem != null && e.Data.GetDataPresent( movedItem.GetType() ) )
			{
				try
				{
					string fromZone = getHeaderTag( movedItem );
					string toZone = getHeaderTag( sender as ListBoxItem );
					// Both tags are zone keys. A day header dropped here gives its day name as the
					// source key, and any exception is ignored.
					copyZoneToZone( fromZone, toZone );
				}
				catch( Exception el )
				{
				}
			}
			e.Effects = DragDropEffects.None;
		}

		private string getHeaderTag( ListBoxItem ls )
		{
			// The header content is a Grid whose first child is the TextBlock; day headers return
			// the day name, zone headers return the zone key.
			Grid headerGrid = ls.Content as Grid;
			return (headerGrid.Children[0] as TextBlock).Tag.ToString();
		}

		/// <summary>
		/// For every zone, the source day's array is written to the target day through XMLComponent
		/// and shown on the matching control. The key joins the int and the zone key, so toDay 4
		/// with zone "A" gives "4A".
		/// </summary>
		private void copyDayToDay( int fromDay, int toDay )
		{
			foreach( var dictionary in _profileInfo.profiles )
			{
				ProfileObject[] objC = dictionary.Value[fromDay];
				XMLComponent.Instance.copyProfileObjectTo( objC, _profileInfo.getProfileKey(), toDay, dictionary.Key, false );
				arrayObjThermo[toDay + dictionary.Key].setNewProfile( objC );
			}
			// The framework is notified once after all zones are copied, then the local profile is
			// re-read so later reads see the copy.
			XMLComponent.Instance.notifySaveToFramework();
			_profileInfo = XMLComponent.Instance.getRunningProfile();
			if( notifyChange != null )
				notifyChange( this, null );
		}

		/// <summary>
		/// Returns the first dayOfWeek index whose name compares equal, or -1 when none does.
		/// </summary>
		private int getIdDayFromDayName( string dayName )
		{
			for( int idx = 0; idx < CommonResources.Instance.dayOfWeek.Count(); idx++ )
			{
				if( CommonResources.Instance.dayOfWeek[idx].CompareTo( dayName ) == 0 )
					return idx;
			}
			return -1;
		}

		/// <summary>
		/// Returns the key of the first zone whose description compares equal, or an empty string
		/// when none does.
		/// </summary>
		private string getIdZoneFromZoneName( string zoneName )
		{
			foreach( var dictionary in _profileInfo.zoneDictionary )
			{
				if( dictionary.Value.Desc.CompareTo( zoneName ) == 0 )
					return dictionary.Key;
			}
			return "";
		}

		private void copyZoneToZone( string zoneStart, string zoneEnd )
		{
			// Iterates the displayed days, copying each day's array from the source zone to the
			// same day of the target zone.
			for( int dayIdx = 0; dayIdx < CommonResources.Instance.dayList.Count(); dayIdx++ )
			{
				ProfileObject[] objC = _profileInfo.profiles[zoneStart][int.Parse( CommonResources.Instance.dayList[dayIdx] )];
				XMLComponent.Instance.copyProfileObjectTo( objC, _profileInfo.getProfileKey(), int.Parse( CommonResources.Instance.dayList[dayIdx] ), zoneEnd, false );
				arrayObjThermo[CommonResources.Instance.dayList[dayIdx] + zoneEnd].setNewProfile( objC );
			}
			XMLComponent.Instance.notifySaveToFramework();
			_profileInfo = XMLComponent.Instance.getRunningProfile();
			if( notifyChange != null )
				notifyChange( this, null );
		}

		//Edit single profile
		private void thermoProfCtrl_MouseDoubleClick( object sender, MouseButtonEventArgs e )
		{
			//Azzero così non passa su OnMouseDown
			e.Handled = true;
			// Opens the single-profile editor for the double-clicked control.
			editSelectedProfile( sender as ElneViaProfileControl );
		}
		private void editSelectedProfile( ElneViaProfileControl profile )
		{
			// Buttons stay blocked while the editor window is open; thermoProfileCtrlWindow_Hide
			// restores them.
			blockButtonState();
			string zona = profile.getValueZone();
			string giorno = profile.getValueDay();

			// The second argument true builds a separate editor control from the clicked control's
			// profile; the matrix control changes only after the window hides.
			ElneViaProfileControl singleEdit = new ElneViaProfileControl( profile.getProfile(), true, profile.getProgramType() );
			singleEdit.setValues( CommonResources.Instance.setval( giorno, CommonResources.Instance.dayOfWeek[int.Parse( giorno )], zona, _profileInfo.zoneDictionary[zona].Desc, XMLComponent.Instance.getRunningProfile().zoneDictionary[zona] ) );

			// The handler is attached at most once, even while the window is open, and detached in
			// thermoProfileCtrlWindow_Hide on every hide.
			thermoProfileCtrlWindow.IsVisibleChanged -= thermoProfileCtrlWindow_Hide;
			thermoProfileCtrlWindow.IsVisibleChanged += thermoProfileCtrlWindow_Hide;
			//Visualizza la finestra
			Dictionary<ExternalWindow.strLabel, string> lab = new Dictionary<ExternalWindow.strLabel, string>();
			lab.Add( ExternalWindow.strLabel.btnCancelTxt, Localize.GetString( "btnCaptionCancel" ) );
			lab.Add( ExternalWindow.strLabel.supportText, Localize.GetString( "lblSupportArea" ) );
			lab.Add( ExternalWindow.strLabel.btnConfirmTxt, Localize.GetString( "btnCaptionConfirm" ) );
			lab.Add( ExternalWindow.strLabel.lblDoYouWantToCont, Localize.GetString( "lblDoYouWantToCont" ) );
			lab.Add( ExternalWindow.strLabel.lblYes, Localize.GetString( "lblYes" ) );
			lab.Add( ExternalWindow.strLabel.lblNo, Localize.GetString( "lblNo" ) );
			lab.Add( ExternalWindow.strLabel.lblConfirm, Localize.GetString( "lblConfirmation" ) );
			lab.Add( ExternalWindow.strLabel.lblCount, Localize.GetString( "lblCountNumber" ) );
			lab.Add( ExternalWindow.strLabel.lblWarning, Localize.GetString( "lblCountWarning" ) );
			// The window is initialised with the editor control and the localised captions for its
			// buttons and prompts.
			thermoProfileCtrlWindow.Init( singleEdit, lab );

			try
			{
				CommonResources.Instance.themeParser.ApplyTheme( thermoProfileCtrlWindow );	
			}
			catch( Exception el )
			{
				// A theme failure is logged, and the window is still shown.
				CommonResources.Instance.logger.Log( "Errore chiamata THEMEPARSER : " + el );
			}

			thermoProfileCtrlWindow.setWindowLabel( Localize.GetString( "lblZone" ) + ": " + _profileInfo.zoneDictionary[zona].Desc + " - " + Localize.GetString( "lblDay" ) + ": " + CommonResources.Instance.dayOfWeek[int.Parse( giorno )] );
			// Show is not modal, so this method returns while the editor is still open.
			thermoProfileCtrlWindow.Show();
		}

		private void thermoProfileCtrlWindow_Hide( object sender, DependencyPropertyChangedEventArgs e )
		{
			// Only the transition to hidden is handled; becoming visible is ignored.
			if( (bool) e.NewValue == false )
			{
				thermoProfileCtrlWindow.IsVisibleChanged -= thermoProfileCtrlWindow_Hide;
				restoreButtonState();
				//Test sul controller !
				if( ((ExternalWindow) sender).getController() != null )
				{
					// The result is applied only when the edited profile has at most 13 entries: a
					// count of 13 gives 12 and is applied, while 14 is skipped. Either way the
					// buttons have already been restored.
					if( ((ExternalWindow) sender).getController().getProfile().Count() - 1 <= 12 )
					{
						// The write targets the day and zone reported by the editor's controller,
						// and the profile is read from that same controller.
						updateProfileAndRefresh( ((ExternalWindow) sender).getController(), ((ExternalWindow) sender).getController().getProfile() );
					}
				}
			}
		}

	}
}
