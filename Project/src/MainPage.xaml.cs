/*
 * Hosts the calculator's main page, turning key taps into edits of an expression held by an Editor
 * and rendering the input and its result with a Drawer. Every edit rebuilds the input drawing tree
 * from the editor's term and redraws it through Draw, which also shows either the result or a
 * tappable error list and then re-lays out both panes. Pressing an "=" key builds a calculation
 * tree and simplifies it, either inline or on a worker thread whose result is marshalled back to
 * the UI thread. The shared _calculationState flag makes Draw a no-op until that result is in, and
 * most handlers set CancelCalculation first. App.Data holds the keyboards, zoom, splitter
 * position, history and current input, and the handlers write changes back to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
using Mathematics;
using System.Threading;
using Windows.ApplicationModel.Store;
using Microsoft.Phone.Tasks;
using Project.Resources;

namespace Project
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Variables ///////////////////////////////////////////////////////////////////////////////

        bool _dataLoaded;
        /// <summary>
        /// None while idle and Calculating while an "=" evaluation runs; Draw returns early and
        /// further "=" presses are ignored until it goes back to None.
        /// </summary>
        CalculationState _calculationState;
        Calculator _calculator;
        Editor _editor;
        Drawer _drawer;
        /// <summary>
        /// Errors from the last evaluation; null after any input change, and filled together with
        /// _outputTree once a calculation finishes.
        /// </summary>
        List<Error> _errors;
        /// <summary>
        /// Drawing tree of the editor's term with placeholders, rebuilt after each edit or cursor
        /// move.
        /// </summary>
        Tree _inputTree;
        /// <summary>
        /// Last calculation result; null whenever the input has changed since it was computed.
        /// </summary>
        Tree _outputTree;
        /// <summary>
        /// Tracks page-wide drags and pinches so key and output handlers can ignore a release that
        /// ended a gesture.
        /// </summary>
        MouseMove _mouseMove;
        /// <summary>
        /// Separate trackers for the input pane, the history list and the key list, each started
        /// and checked within its own element.
        /// </summary>
        MouseMove _inputControlMouseMove;
        MouseMove _inputListMouseMove;
        Brush _inputListContainerSeparatorBrush;
        /// <summary>
        /// Keyboard button that was held down, so the key picked next from the key list can replace
        /// its key.
        /// </summary>
        CalculatorButton _calculatorButtonSelected;
        MouseMove _keyListMouseMove;
        /// <summary>
        /// One grid per App.Data keyboard, in the same order, so a keyboard index also indexes this
        /// array.
        /// </summary>
        Grid[] _keyboardGrids;
        Brush _errorBrush;
        Brush _errorBrushSelected;
        DoubleAnimation _calculationCancelButtonAnimation;
        Storyboard _calculationCancelButtonStoryboard;
        /// <summary>
        /// Cursor element from the latest input drawing, used to scroll the input pane so the
        /// cursor stays in view.
        /// </summary>
        TextBlock _cursorTextBlock;

        // Constructors ////////////////////////////////////////////////////////////////////////////

        public MainPage()
        {
            // Must run first so the named XAML elements used below, such as
            // CalculationCancelButton, exist.
            InitializeComponent();

            this._dataLoaded = false;
            this._calculationState = CalculationState.None;
            // The calculator measures text through this drawer, so layout during drawing-tree
            // building matches what is rendered.
            this._drawer = new Drawer(true, 3, true);
            this._calculator = new Calculator();
            this._calculator.CalculateVariables = true;
            this._calculator.MeasureText = new MeasureTextMethod(this._drawer.MeasureText);
            this._editor = new Editor();
            this._mouseMove = new MouseMove();
            this._inputControlMouseMove = new MouseMove();
            this._inputListMouseMove = new MouseMove();
            // Semi-transparent white used for the one-pixel lines between history entries.
            this._inputListContainerSeparatorBrush = new SolidColorBrush(Color.FromArgb(63, 0xFF, 0xFF, 0xFF));
            this._keyListMouseMove = new MouseMove();
            this._errorBrush = new SolidColorBrush(Colors.Red);
            // Yellow marks an error line while it is pressed; the handlers in Draw restore the red
            // brush on release or leave.
            this._errorBrushSelected = new SolidColorBrush(Color.FromArgb(0xFF, 0xFF, 0xFF, 0x00));

            // Data loading waits for Loaded because LoadData reads actual row heights, which only
            // exist after layout.
            this.Loaded += MainPage_Loaded;
            this.BackKeyPress += MainPage_BackKeyPress;

            // Fades the cancel button in from invisible to opaque over two seconds each time a
            // calculation starts.
            this._calculationCancelButtonAnimation = new DoubleAnimation() { From = 0, To = 1, AutoReverse = false, Duration = TimeSpan.FromMilliseconds(2000) };
            Storyboard.SetTarget(this._calculationCancelButtonAnimation, this.CalculationCancelButton);
            Storyboard.SetTargetProperty(this._calculationCancelButtonAnimation, new PropertyPath("(Opacity)"));

            this._calculationCancelButtonStoryboard = new Storyboard();
            this._calculationCancelButtonStoryboard.Children.Add(this._calculationCancelButtonAnimation);
        }

        // Events //////////////////////////////////////////////////////////////////////////////////

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the page is shown again; LoadData's own flag keeps the
            // setup to one run.
            this.LoadData();
        }

        /// <summary>
        /// Back first cancels any running calculation, then closes an open overlay instead of
        /// leaving the page. Only when nothing was closed, on the second or seventh run as counted
        /// by App.Data, and if the user has not yet rated the app, does it check the store
        /// licenses. If neither named product license is active, it shows the exit grid and keeps
        /// the app open.
        /// </summary>
        private void MainPage_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this._calculator.CancelCalculation = true;

            if (this.InputListScrollViewer.Visibility == System.Windows.Visibility.Visible)
            {
                e.Cancel = true;

                this.InputListScrollViewer.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (this.KeyList.Visibility == System.Windows.Visibility.Visible)
            {
                e.Cancel = true;

                this.KeyList.Visibility = System.Windows.Visibility.Collapsed;
            }

            if (App.Data.ExecutionCounter == 2 || App.Data.ExecutionCounter == 7)
            {
                if (!App.Data.Reviewed && e.Cancel == false && this.ExitGrid.Visibility == Visibility.Collapsed)
                {
                    try
                    {
                        // Reading licenses can throw (for example when a named product is
                        // missing); the empty catch then lets the back press go ahead.
                        var productLicenses = CurrentApp.LicenseInformation.ProductLicenses;

                        if (!productLicenses["CalculatorPremium"].IsActive && !productLicenses["CalculatorStandard"].IsActive)
                        {
                            e.Cancel = true;

                            this.ExitGrid.Visibility = Visibility.Visible;
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Marks the app as rated so the exit prompt is not offered again, then opens the store
        /// rating page.
        /// </summary>
        private void ExitReviewButton_Click(object sender, RoutedEventArgs e)
        {
            App.Closing = true;

            App.Data.Reviewed = true;

            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();

            marketplaceReviewTask.Show();
        }

        /// <summary>
        /// Opens a prefilled feedback mail to the address held in the app resources.
        /// </summary>
        private void ExitFeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            App.Closing = true;

            EmailComposeTask emailComposeTask = new EmailComposeTask();

            emailComposeTask.To = AppResources.S_Email;
            emailComposeTask.Subject = AppResources.ApplicationTitle + " - Feedback";

            emailComposeTask.Show();
        }

        private void ExitExitButton_Click(object sender, RoutedEventArgs e)
        {
            App.ExitApplication();
        }

        // Crear y cargar datos ////////////////////////////////////////////////////////////////////

        private void LoadData()
        {
            // Guard against running twice: a second run would add the keyboards and key-list grids
            // to the layout again.
            if (!this._dataLoaded)
            {
                this._dataLoaded = true;

                // Loads saved settings, passing the current top-row height; everything below reads
                // from the returned App.Data.
                App.Data = Data.Load(this.Row1.ActualHeight);

                // Datos

                this._calculator.AngleMeasure = (AngleMeasure)App.Data.AngleMeasureKey.SwitchNumber;
                
                this.InputControlZoomer.ScaleX = App.Data.Zoom;
                this.InputControlZoomer.ScaleY = App.Data.Zoom;
                this.OutputControlZoomer.ScaleX = App.Data.Zoom;
                this.OutputControlZoomer.ScaleY = App.Data.Zoom;

                // Space shared by the input and output rows is the first layout row minus the
                // middle row. Both are set as star lengths in pixel units, so they split that
                // space in proportion, e.g. 600 total with splitter 250 gives 250 and 350.
                double rowHeight = this.LayoutRoot.RowDefinitions[0].ActualHeight - this.Row2.ActualHeight;

                this.Row1.Height = new GridLength(App.Data.SplitterY, GridUnitType.Star);
                this.Row3.Height = new GridLength(rowHeight - App.Data.SplitterY, GridUnitType.Star);

                // Crear la lista de botones

                this.CreateKeyList();

                // Crear las teclas

                this.CreateKeyboards();
                // Must follow CreateKeyboards, because SelectKeyboardGrid walks the _keyboardGrids
                // array it fills.
                this.SelectKeyboardGrid(App.Data.ShiftKey.SwitchNumber);

                // Cargar los datos de entrada

                this._editor.Term = App.Data.InputTerm;
                // The cursor index is restored after the term, since it indexes into that term.
                this._editor.CursorIndex = App.Data.CursorIndex;

                // Dibujar los datos de entrada

                DrawAndScrollToCursor();
            }
        }

        /// <summary>
        /// Lays out every available key in rows of five for the long-press picker. A null entry
        /// ends the current row, starts a new row with a 20-pixel top gap and is skipped. For
        /// example, keys a,b,c,null,d give a row a,b,c and a gapped row holding d.
        /// </summary>
        public void CreateKeyList()
        {
            Grid grid = null;
            int gridPosition = 0;

            for (int i = 0; i < App.Data.Keys.Count; i++)
            {
                // gridPosition is 0 on the first pass and 5 after a full row, so both open a new
                // grid.
                if (gridPosition % 5 == 0 || App.Data.Keys[i] == null)
                {
                    gridPosition = 0;

                    grid = new Grid();

                    for (int j = 0; j < 5; j++)
                    {
                        grid.ColumnDefinitions.Add(new ColumnDefinition());
                    }

                    this.KeyListContainer.Children.Add(grid);

                    if (App.Data.Keys[i] == null)
                    {
                        // Skips the null separator so the key after it becomes the first button of
                        // the new row.
                        i++;

                        grid.Margin = new Thickness(0, 20, 0, 0);
                    }
                }

                // Crear la tecla

                CalculatorButton button = new CalculatorButton();

                button.Key = App.Data.Keys[i];
                // Picker buttons have their switcher turned off, and their tap goes to the
                // selection handler rather than to ButtonClick.
                button.EnableSwitcher = false;
                button.MouseLeftButtonUp += CalculatorButtonSelection_MouseLeftButtonUp;

                grid.Children.Add(button);
                Grid.SetColumn(button, gridPosition);

                gridPosition++;
            }
        }

        /// <summary>
        /// Builds one hidden-or-shown grid per saved keyboard and places them all in layout row 1,
        /// stacked in the same cell; SelectKeyboardGrid decides which is visible.
        /// </summary>
        public void CreateKeyboards()
        {
            this._keyboardGrids = new Grid[App.Data.Keyboards.Count];

            for (int i = 0; i < App.Data.Keyboards.Count; i++)
            {
                this._keyboardGrids[i] = this.CreateKeyboard(App.Data.Keyboards[i], i);

                this.LayoutRoot.Children.Add(this._keyboardGrids[i]);
                Grid.SetRow(this._keyboardGrids[i], 1);
            }
        }

        /// <summary>
        /// Builds a 5-column by 8-row grid for the keyboard's 40 slots. Each slot i goes to row i /
        /// 5 and column i % 5, so slot 17 lands in row 3, column 2. Null slots stay empty cells.
        /// Each button records its keyboard index and slot so a long-press replacement can be
        /// written back into App.Data.
        /// </summary>
        private Grid CreateKeyboard(Data.Keyboard keyboard, int keyboardIndex)
        {
            Grid grid = new Grid();

            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition());
            
            for (int i = 0; i < 40; i++)
            {
                Data.Key key = keyboard[i];

                if (key != null)
                {
                    CalculatorButton button = new CalculatorButton();

                    button.Key = key;
                    button.KeyboardIndex = keyboardIndex;
                    button.KeyboardPosition = i;
                    button.MouseLeftButtonDown += this.CalculatorButton_MouseLeftButtonDown;
                    button.MouseLeftButtonUp += this.CalculatorButton_MouseLeftButtonUp;
                    button.Hold += this.CalculatorButton_Hold;

                    grid.Children.Add(button);
                    // Integer division gives the row and the remainder the column; this must match
                    // the 40-slot loop bound.
                    Grid.SetRow(button, i / 5);
                    Grid.SetColumn(button, i % 5);
                }
            }
            
            return grid;
        }

        // Eventos de controles ////////////////////////////////////////////////////////////////////

        private void LayoutRoot_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // While the history list or key picker is open, pinches and drags must not zoom or
            // move the splitter behind it.
            if (this.InputListScrollViewer.Visibility == System.Windows.Visibility.Visible)
            {
                return;
            }

            if (this.KeyList.Visibility == System.Windows.Visibility.Visible)
            {
                return;
            }

            // Pinch zoom multiplies the current scale and clamps it to 0.5–2. For example, 1.8
            // times 1.2 is 2.16, which is clamped to 2. Input and output share the value, and it
            // is saved for the next run.
            if (e.PinchManipulation != null)
            {
                double zoom = this.InputControlZoomer.ScaleX * e.PinchManipulation.DeltaScale;

                if (zoom < 0.5)
                {
                    zoom = 0.5;
                }

                if (zoom > 2)
                {
                    zoom = 2;
                }

                this.InputControlZoomer.ScaleX = zoom;
                this.InputControlZoomer.ScaleY = zoom;
                this.OutputControlZoomer.ScaleX = zoom;
                this.OutputControlZoomer.ScaleY = zoom;

                App.Data.Zoom = zoom;

                // Flags the gesture on the shared tracker, whose WasMoving the tap handlers check
                // before acting.
                this._mouseMove.Set();
            }
            
            // A drag moves the splitter by the vertical translation, keeping each pane at least 50
            // pixels. With 600 pixels shared, a target of 30 becomes 50 and the lower row gets
            // 550.
            if (e.DeltaManipulation != null)
            {
                double rowHeight = this.LayoutRoot.RowDefinitions[0].ActualHeight - this.Row2.ActualHeight;
                double splitterPosition = this.Row1.ActualHeight + e.DeltaManipulation.Translation.Y;

                if (splitterPosition < 50)
                {
                    splitterPosition = 50;
                }

                if (splitterPosition > rowHeight - 50)
                {
                    splitterPosition = rowHeight - 50;
                }

                this.Row1.Height = new GridLength(splitterPosition, GridUnitType.Star);
                this.Row3.Height = new GridLength(rowHeight - splitterPosition, GridUnitType.Star);

                App.Data.SplitterY = splitterPosition;

                this._mouseMove.Set();
            }

            // Both panes change size here, so their containers and control positions are
            // recomputed.
            this.RefreshControls();
        }

        private void LayoutRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this._mouseMove.Start(e.GetPosition(this.LayoutRoot));
        }

        /// <summary>
        /// Tapping a valid result replaces the input with the result's 2D text (variables kept),
        /// clears the result and saves the new input. It is ignored after a drag or when the result
        /// has errors.
        /// </summary>
        private void MoveOutputToInput_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this._calculator.CancelCalculation = true;

            if (this._outputTree != null && this._errors.Count == 0 && !this._mouseMove.WasMoving)
            {
                this._editor.Clear();
                // Clear first, so Insert places the whole result as the new term rather than
                // inside the old one.
                this._editor.Insert(this._calculator.CreateTermString(this._outputTree, OutputType.String2DWithVariables));

                this._inputTree = this._calculator.CreateDrawingTree(this._editor.GetTermWithPlaceholders());
                this._outputTree = null;
                this._errors = null;
                App.Data.InputTerm = this._editor.Term;
                App.Data.CursorIndex = this._editor.CursorIndex;

                this.Draw();
            }
        }

        // Eventos de InputListScrollViewer ////////////////////////////////////////////////////////

        private void InputListButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this._calculator.CancelCalculation = true;

            if (App.Data.Inputs.Count > 0 && !this._mouseMove.WasMoving)
            {
                this.InputListScrollViewer.Visibility = Visibility.Visible;
                this.InputListContainer.Children.Clear();

                bool first = true;

                foreach (String stringTerm in App.Data.Inputs)
                {
                    if (!first)
                    {
                        Rectangle rect = new Rectangle();

                        rect.Fill = this._inputListContainerSeparatorBrush;
                        rect.Height = 1;

                        this.InputListContainer.Children.Add(rect);
                    }

                    first = false;

                    CalculatorSimpleButton button = new CalculatorSimpleButton();

                    Tree drawingTree = this._calculator.CreateDrawingTree(stringTerm);

                    this._calculator.Draw(drawingTree, Mathematics.FontSize.Medium, -1);
                    this._drawer.DrawTree(button.DrawingBox, drawingTree, 2, 2);

                    // The extra 4 covers the 2-pixel inset on both sides before scaling by the
                    // drawer zoom.
                    button.Height = (drawingTree.Drawing.Height + 4) * this._drawer.Zoom;
                    button.Tag = stringTerm;
                    button.MouseLeftButtonUp += this.InputListContainer_MouseLeftButtonUp;

                    this.InputListContainer.Children.Add(button);
                }
            }
        }

        /// <summary>
        /// Loads the tapped history term into the editor in place of the current input, unless the
        /// touch was a scroll of the list.
        /// </summary>
        private void InputListContainer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!this._inputListMouseMove.WasMoving)
            {
                this.InputListScrollViewer.Visibility = System.Windows.Visibility.Collapsed;

                this._editor.Clear();

                this._editor.Insert((sender as CalculatorSimpleButton).Tag as String);

                this._inputTree = this._calculator.CreateDrawingTree(this._editor.GetTermWithPlaceholders());
                this._outputTree = null;
                this._errors = null;
                App.Data.InputTerm = this._editor.Term;
                App.Data.CursorIndex = this._editor.CursorIndex;

                this.Draw();
            }
        }

        private void InputListScrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            // The history list treats movement over 10 pixels as scrolling; the input pane below
            // uses 25.
            this._inputListMouseMove.Set(e.GetPosition(this.InputListScrollViewer), 10);
        }

        private void InputListScrollViewer_MouseLeftButtonDownUp(object sender, MouseButtonEventArgs e)
        {
            this._inputListMouseMove.Start(e.GetPosition(this.InputListScrollViewer));
        }

        // Eventos de InputControl /////////////////////////////////////////////////////////////////

        private void InputControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this._inputControlMouseMove.Start(e.GetPosition(this.InputControlScrollViewer));
        }

        /// <summary>
        /// A tap in the input pane moves the cursor to the touched spot. The position is divided by
        /// the drawer zoom so it is in the units the drawing tree was laid out in.
        /// </summary>
        private void InputControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this._calculator.CancelCalculation = true;

            // Measured at release, so WasMoving below reflects the whole press.
            this._inputControlMouseMove.Set(e.GetPosition(this.InputControlScrollViewer), 25);

            if (!this._inputControlMouseMove.WasMoving)
            {
                Point position = e.GetPosition(this.InputControl);
                
                this._editor.SetCursorIndexOnPosition(this._calculator, new MeasureTextMethod(this._drawer.MeasureText), position.X / this._drawer.Zoom, position.Y / this._drawer.Zoom);

                // Rebuilt because the placeholder term can change when the cursor moves.
                this._inputTree = this._calculator.CreateDrawingTree(this._editor.GetTermWithPlaceholders());

                this.Draw();
            }
        }

        // Eventos del teclado de la calculadora ///////////////////////////////////////////////////

        private void CalculatorButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any key press stops a running calculation at once, before the release decides what
            // the key does.
            this._calculator.CancelCalculation = true;
        }

        private void CalculatorButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this._calculator.CancelCalculation = true;

            // Key releases are ignored while the key picker is open, since that overlay handles
            // its own taps.
            if (this.KeyList.Visibility == System.Windows.Visibility.Visible)
            {
                return;
            }

            if (!this._mouseMove.WasMoving)
            {
                this.InputListScrollViewer.Visibility = System.Windows.Visibility.Collapsed;

                this.ButtonClick(sender);
            }
        }

        /// <summary>
        /// A long press opens the key picker to reassign this button; the release that follows is
        /// swallowed by the KeyList check above.
        /// </summary>
        private void CalculatorButton_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (this.InputListScrollViewer.Visibility == System.Windows.Visibility.Visible)
            {
                return;
            }

            if (this._mouseMove.WasMoving == false)
            {
                this.KeyList.Visibility = Visibility.Visible;

                this._calculatorButtonSelected = sender as CalculatorButton;
            }
        }

        /// <summary>
        /// Puts the picked key on the held button and stores it in the saved keyboard at the same
        /// slot, so it is kept for later sessions.
        /// </summary>
        private void CalculatorButtonSelection_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!this._keyListMouseMove.WasMoving)
            {
                this._calculatorButtonSelected.Key = (sender as CalculatorButton).Key;

                App.Data.Keyboards[this._calculatorButtonSelected.KeyboardIndex][this._calculatorButtonSelected.KeyboardPosition] = this._calculatorButtonSelected.Key;

                this.KeyList.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void KeyListScrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            this._keyListMouseMove.Set(e.GetPosition(this.InputListScrollViewer), 10);
        }

        private void KeyListScrollViewer_MouseLeftButtonDownUp(object sender, MouseButtonEventArgs e)
        {
            this._keyListMouseMove.Start(e.GetPosition(this.InputListScrollViewer));
        }

        /// <summary>
        /// Dispatches on the key name. Keys that change the input discard the previous result and
        /// errors first. Control keys (shift, angle, help, donation, rating, clipboard) run their
        /// action without redrawing. Editing keys, cursor moves and a synchronous "=" end with a
        /// redraw that keeps the cursor visible.
        /// </summary>
        private void ButtonClick(object sender)
        {
            CalculatorButton button = sender as CalculatorButton;

            // The "NULL" key does nothing at all, not even a redraw.
            if (button.Key.Name == "NULL")
            {

            }
            else
            {
                // These keys leave the input unchanged, so the shown result stays valid; every
                // other key, "=" included, clears it.
                if (button.Key.Name != "shift" &&
                    button.Key.Name != "angleMeasure" &&
                    button.Key.Name != "help" &&
                    button.Key.Name != "donation" &&
                    button.Key.Name != "review" &&
                    button.Key.Name != "outputToClipboard" &&
                    button.Key.Name != "left" &&
                    button.Key.Name != "right")
                {
                    this._outputTree = null;
                    this._errors = null;
                }

                if (button.Key.Name == "shift")
                {
                    this.SelectKeyboardGrid(button.Key.SwitchNumber);
                }
                else if (button.Key.Name == "angleMeasure")
                {
                    // The angle key's switcher state lives in App.Data, so the calculator reads
                    // the mode from there.
                    this._calculator.AngleMeasure = (AngleMeasure)App.Data.AngleMeasureKey.SwitchNumber;
                }
                else if (button.Key.Name == "help")
                {
                    this.NavigationService.Navigate(new Uri("/ExtraPage.xaml?PivotSelectedIndex=0", UriKind.Relative));
                }
                else if (button.Key.Name == "donation")
                {
                    this.NavigationService.Navigate(new Uri("/ExtraPage.xaml?PivotSelectedIndex=1", UriKind.Relative));
                }
                else if (button.Key.Name == "review")
                {
                    App.Data.Reviewed = true;

                    MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();

                    marketplaceReviewTask.Show();
                }
                else if (button.Key.Name == "outputToClipboard")
                {
                    // Copies the result as plain text, and only when a result exists without
                    // errors.
                    if (this._outputTree != null && this._errors.Count == 0)
                    {
                        Clipboard.SetText(this._calculator.CreateTermString(this._outputTree, OutputType.String));
                    }
                }
                else if (button.Key.Name[0] == '=')
                {
                    // A press while a calculation runs is ignored, though the input redraw at the
                    // end still happens.
                    if (this._calculationState != CalculationState.Calculating)
                    {
                        this._calculationState = CalculationState.Calculating;

                        if (button.Key.Name == "=")
                        {
                            this._calculator.OutputValueBase = 10;
                        }
                        else if (button.Key.Name == "=hex")
                        {
                            this._calculator.OutputValueBase = 16;
                        }
                        else if (button.Key.Name == "=oct")
                        {
                            this._calculator.OutputValueBase = 8;
                        }
                        else if (button.Key.Name == "=bin")
                        {
                            this._calculator.OutputValueBase = 2;
                        }

                        this.CalculationCancelButton.Visibility = System.Windows.Visibility.Visible;
                        this.OutputControlScrollViewer.Visibility = Visibility.Collapsed;

                        // Stop before Begin restarts the fade from transparent on every new
                        // calculation.
                        this._calculationCancelButtonStoryboard.Stop();
                        this._calculationCancelButtonStoryboard.Begin();

                        // Built from the editor term on the UI thread; only simplification moves
                        // to the worker.
                        Tree tree = this._calculator.CreateCalculationTree(this._editor.Term);

                        if (this._calculator.UseNewThread)
                        {
                            // Simplifies off the UI thread, then posts back to it, since the
                            // result fields and controls are only touched there. The result is
                            // kept only if CancelCalculation is clear when the post runs. The
                            // state goes back to None before Draw, because Draw does nothing while
                            // Calculating.
                            ThreadStart del = delegate ()
                            {
                                tree = this._calculator.CalculateSimplified(tree);

                                this.Dispatcher.BeginInvoke(() =>
                                {
                                    if (!this._calculator.CancelCalculation)
                                    {
                                        this._outputTree = tree;
                                        this._errors = this._calculator.Errors.ErrorsToList();
                                    }

                                    this._calculationState = CalculationState.None;

                                    this.Draw();
                                });
                            };

                            Thread thread = new Thread(del);

                            thread.Start();

                            // Returns so the redraw at the end does not run now; the posted
                            // callback draws once the result is ready.
                            return;
                        }
                        else
                        {
                            tree = this._calculator.CalculateSimplified(tree);
                            this._outputTree = tree;
                            this._errors = this._calculator.Errors.ErrorsToList();
                            this._calculationState = CalculationState.None;
                        }
                    }
                }
                else if (button.Key.Name == "left")
                {
                    this._editor.MoveLeft();
                }
                else if (button.Key.Name == "right")
                {
                    this._editor.MoveRight();
                }
                else if (button.Key.Name == "clear")
                {
                    this._editor.Clear();
                }
                else if (button.Key.Name == "delete")
                {
                    this._editor.Delete();
                }
                else if (button.Key.Name == "hex")
                {
                    this._editor.SetBase(16);
                }
                else if (button.Key.Name == "dec")
                {
                    this._editor.SetBase(10);
                }
                else if (button.Key.Name == "oct")
                {
                    this._editor.SetBase(8);
                }
                else if (button.Key.Name == "bin")
                {
                    this._editor.SetBase(2);
                }
                else if (button.Key.IsInputTermDrawing)
                {
                    this._editor.InsertDrawing(button.Key.InputTerm);
                }
                else
                {
                    this._editor.Insert(button.Key.InputTerm);

                    // A key name found in "ABCDEF" inserts its term and also switches the editor
                    // to hexadecimal.
                    if ("ABCDEF".Contains(button.Key.Name))
                    {
                        this._editor.SetBase(16);
                    }
                }

                // Left and right were spared from clearing the result above but still need a
                // redraw here to move the cursor.
                if (button.Key.Name != "shift" &&
                    button.Key.Name != "angleMeasure" &&
                    button.Key.Name != "help" &&
                    button.Key.Name != "donation" &&
                    button.Key.Name != "review" &&
                    button.Key.Name != "outputToClipboard")
                {
                    this.DrawAndScrollToCursor();
                }
            }
        }

        // Eventos del control de aviso de cálculo /////////////////////////////////////////////////

        private void CalculationCancelButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only sets the flag; the calculation result callback then discards the result and
            // resets the state.
            this._calculator.CancelCalculation = true;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////

        private void SelectKeyboardGrid(int keyboardIndex)
        {
            // Shows only the grid at keyboardIndex; an index outside the array hides every
            // keyboard.
            for (int i = 0; i < this._keyboardGrids.Length; i++)
            {
                this._keyboardGrids[i].Visibility = (keyboardIndex == i) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Rebuilds and draws the input, then scrolls so the cursor stays at least 50 pixels inside
        /// each edge of the input pane. Finally it saves term and cursor to App.Data.
        /// </summary>
        private void DrawAndScrollToCursor()
        {
            this._inputTree = this._calculator.CreateDrawingTree(this._editor.GetTermWithPlaceholders());

            this.Draw();

            // Forces layout so the new cursor element has a position before it is measured.
            this.InputControlScrollViewer.UpdateLayout();

            if (this._cursorTextBlock != null)
            {
                // Measures the cursor's left edge at half its height, in scroll viewer
                // coordinates.
                Point cursorPosition = this._cursorTextBlock.TransformToVisual(this.InputControlScrollViewer).Transform(new Point(0, this._cursorTextBlock.ActualHeight / 2));

                if (cursorPosition.X < 50)
                {
                    this.InputControlScrollViewer.ScrollToHorizontalOffset(this.InputControlScrollViewer.HorizontalOffset + cursorPosition.X - 50);
                }
                else if (cursorPosition.X > this.InputControlScrollViewer.ActualWidth - 50)
                {
                    // For example, with a 480-pixel view and the cursor at 470, which is past 430,
                    // the offset grows by 470 − 480 + 50 = 40.
                    this.InputControlScrollViewer.ScrollToHorizontalOffset(this.InputControlScrollViewer.HorizontalOffset + cursorPosition.X - this.InputControlScrollViewer.ActualWidth + 50);
                }
                
                if (cursorPosition.Y < 50)
                {
                    this.InputControlScrollViewer.ScrollToVerticalOffset(this.InputControlScrollViewer.VerticalOffset + cursorPosition.Y - 50);
                }
                else if (cursorPosition.Y > this.InputControlScrollViewer.ActualHeight - 50)
                {
                    this.InputControlScrollViewer.ScrollToVerticalOffset(this.InputControlScrollViewer.VerticalOffset + cursorPosition.Y - this.InputControlScrollViewer.ActualHeight + 50);
                }
            }

            App.Data.InputTerm = this._editor.Term;
            App.Data.CursorIndex = this._editor.CursorIndex;
        }

        /// <summary>
        /// Redraws the input with its cursor and brackets, then either the error list or the
        /// result, then re-lays out both panes. While a calculation runs it returns at once,
        /// leaving the cancel button showing.
        /// </summary>
        private void Draw()
        {
            if (this._calculationState == CalculationState.Calculating)
            {
                return;
            }

            this.CalculationCancelButton.Visibility = System.Windows.Visibility.Collapsed;
            this.OutputControlScrollViewer.Visibility = System.Windows.Visibility.Visible;

            if (this._inputTree != null)
            {
                this.InputControl.Children.Clear();
                // The editor's cursor index lets the calculator place the cursor and pick the
                // brackets to highlight.
                this._calculator.Draw(this._inputTree, Mathematics.FontSize.Medium, this._editor.CursorIndex);
                this._drawer.DrawTree(this.InputControl, this._inputTree, 0, 0, this._calculator.CursorLeftBracket, this._calculator.CursorRightBracket);
                this._cursorTextBlock = this._drawer.CursorTextBlock;

                this.InputControl.Width = this._inputTree.Drawing.Width * this._drawer.Zoom;
                this.InputControl.Height = this._inputTree.Drawing.Height * this._drawer.Zoom;
            }

            this.OutputControl.Children.Clear();
            this.ErrorControlContainer.Children.Clear();

            // Errors take the output pane's place; each line shows the error name, an arrow and
            // its text. The operators * and / are shown as × and ÷.
            if (this._errors != null && this._errors.Count > 0)
            {
                this.OutputControlScrollViewer.Visibility = Visibility.Collapsed;
                this.ErrorControlScrollViewer.Visibility = Visibility.Visible;

                for (int i = 0; i < this._errors.Count; i++)
                {
                    String errorName = this._errors[i].Name;

                    if (errorName == "*")
                    {
                        errorName = "×";
                    }
                    else if (errorName == "/")
                    {
                        errorName = "÷";
                    }

                    TextBlock textBlock = new TextBlock() { FontSize = 25, Foreground = this._errorBrush };

                    textBlock.MouseLeftButtonDown += (object sender, MouseButtonEventArgs e) =>
                    {
                        this._calculator.CancelCalculation = true;
                        (sender as TextBlock).Foreground = this._errorBrushSelected;
                    };

                    textBlock.MouseLeave += (object sender, MouseEventArgs e) =>
                    {
                        (sender as TextBlock).Foreground = this._errorBrush;
                    };

                    textBlock.MouseLeftButtonUp += (object sender, MouseButtonEventArgs e) =>
                    {
                        this._calculator.CancelCalculation = true;
                        (sender as TextBlock).Foreground = this._errorBrush;
                        // Tag holds the error's position in the term, so tapping a line moves the
                        // cursor there and scrolls to it.
                        this._editor.SetCursorIndex((int)(sender as TextBlock).Tag);
                        this.DrawAndScrollToCursor();
                    };

                    textBlock.Text = errorName + "   →   " + this._errors[i].Text;
                    textBlock.Tag = this._errors[i].Position;

                    this.ErrorControlContainer.Children.Add(textBlock);
                }
            }
            else if (this._outputTree != null)
            {
                this.OutputControlScrollViewer.Visibility = Visibility.Visible;
                this.ErrorControlScrollViewer.Visibility = Visibility.Collapsed;

                // Drawn with cursor index -1, so the result has no cursor.
                this._calculator.Draw(this._outputTree, Mathematics.FontSize.Medium, -1);
                this._drawer.DrawTree(this.OutputControl, this._outputTree, 0, 0);

                this.OutputControl.Width = this._outputTree.Drawing.Width * this._drawer.Zoom;
                this.OutputControl.Height = this._outputTree.Drawing.Height * this._drawer.Zoom;

                // The input term is passed to App.Data.AddResult each time a result is drawn.
                App.Data.AddResult(this._editor.Term);
            }

            this.RefreshControls();
        }

        /// <summary>
        /// Sizes each scrollable container to at least its viewport. Content space is the scaled
        /// control plus 100 horizontally and 20 vertically, i.e. 50 and 10 pixels per side. A
        /// control smaller than its container is centred; otherwise it sits at those margins. For
        /// example, a 400-pixel viewport and a 100-pixel control at scale 1 give left = 200 − 50 =
        /// 150.
        /// </summary>
        private void RefreshControls()
        {
            // The scaled size matters here because the zoomer enlarges the control beyond its
            // ActualWidth and ActualHeight.
            this.InputControlContainer.Width = Math.Max(this.InputControlScrollViewer.ActualWidth, this.InputControl.ActualWidth * this.InputControlZoomer.ScaleX + 100);
            this.InputControlContainer.Height = Math.Max(this.InputControlScrollViewer.ActualHeight, this.InputControl.ActualHeight * this.InputControlZoomer.ScaleY + 20);

            if (this.InputControl.ActualWidth * this.InputControlZoomer.ScaleX < this.InputControlContainer.ActualWidth)
            {
                Canvas.SetLeft(this.InputControl, (this.InputControlContainer.Width / 2) - (this.InputControl.ActualWidth * this.InputControlZoomer.ScaleX / 2));
            }
            else
            {
                // Matches half the 100-pixel horizontal allowance, so wide content has equal
                // margins on both ends when scrolled.
                Canvas.SetLeft(this.InputControl, 50);
            }

            if (this.InputControl.ActualHeight * this.InputControlZoomer.ScaleY < this.InputControlContainer.ActualHeight)
            {
                Canvas.SetTop(this.InputControl, (this.InputControlContainer.Height / 2) - (this.InputControl.ActualHeight * this.InputControlZoomer.ScaleY / 2));
            }
            else
            {
                Canvas.SetTop(this.InputControl, 10);
            }

            // Same sizing and centring as the input pane, with the output's own zoomer.
            this.OutputControlContainer.Width = Math.Max(this.OutputControlScrollViewer.ActualWidth, this.OutputControl.ActualWidth * this.OutputControlZoomer.ScaleX + 100);
            this.OutputControlContainer.Height = Math.Max(this.OutputControlScrollViewer.ActualHeight, this.OutputControl.ActualHeight * this.OutputControlZoomer.ScaleY + 20);

            if (this.OutputControl.ActualWidth * this.OutputControlZoomer.ScaleX < this.OutputControlContainer.ActualWidth)
            {
                Canvas.SetLeft(this.OutputControl, (this.OutputControlContainer.Width / 2) - (this.OutputControl.ActualWidth * this.OutputControlZoomer.ScaleX / 2));
            }
            else
            {
                Canvas.SetLeft(this.OutputControl, 50);
            }

            if (this.OutputControl.ActualHeight * this.OutputControlZoomer.ScaleY < this.OutputControlContainer.ActualHeight)
            {
                Canvas.SetTop(this.OutputControl, (this.OutputControlContainer.Height / 2) - (this.OutputControl.ActualHeight * this.OutputControlZoomer.ScaleY / 2));
            }
            else
            {
                Canvas.SetTop(this.OutputControl, 10);
            }
        }
    }
}
