/*
 * Shows a grid of 12 columns by 8 rows of measurement fields as a WPF user control, lets the user
 * drag-select blocks of cells and change their IDs, and reports hovered cells. InitializeTable
 * must run first: it builds one Border per cell in _borderMatrix and fills _fieldMatrix, and every
 * later redraw, selection or ReloadFields call indexes both. UpdateVisualField redraws a cell from
 * its stored field: a background colour for the field type and a Grid of labels. A left-button
 * drag highlights a rectangle of cells in _selectedCells and raises CellSelectionChanged on
 * release. Releasing the right button during that drag opens an ID dialog instead, and hovering a
 * cell raises FieldMagnifierChanged with values read back from its labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Capture96Classes;
namespace Capture96
{
    public partial class Capture96Table : UserControl
    {
        #region Variables

        /// <summary>
        /// Cell data indexed [column][row], with column 0–11 and row 0–7. The constructor creates
        /// it, but the MeasurementField overload of InitializeTable replaces it with the caller's
        /// array, so later ID edits write into that array.
        /// </summary>
        private MeasurementField[][] _fieldMatrix;
        /// <summary>
        /// The method's own matrix after the MethodField overload of InitializeTable, so that ID
        /// changes reach the method too; null for a measurement.
        /// </summary>
        private MethodField[][] _methodFieldMatrix;

        /// <summary>
        /// Raised synchronously on left-button release with the live selection list, which is
        /// cleared right after the handlers return, so subscribers that need the cells later must
        /// copy them.
        /// </summary>
        public delegate void dCellSelectionChanged(object sender, List<Point> selectedCells);
        public event dCellSelectionChanged CellSelectionChanged;

        /// <summary>
        /// Raised through the dispatcher queue on every Border enter and leave, so handlers run
        /// after the mouse handler has returned.
        /// </summary>
        public delegate void dFieldMagnifierChanged(object sender, FieldMagnifierEventArgs e);
        public event dFieldMagnifierChanged FieldMagnifierChanged;

        /// <summary>
        /// Indexed [column, row] like the field matrix; entries stay null until InitializeTable
        /// runs, so redraws and drags before that fail.
        /// </summary>
        Border[,] _borderMatrix = new Border[12, 8];
        /// <summary>
        /// True from a left-button press until the first left or right button release handled; move
        /// and release handlers ignore input while it is false.
        /// </summary>
        bool _gridCellsSelectionFlag = false;
        /// <summary>
        /// Drag anchor in _grid_cells coordinates; together with the current pointer it spans the
        /// selection rectangle.
        /// </summary>
        Point _mouseDownPosition = new Point(0.0, 0.0);
        /// <summary>
        /// Selected cells as Point(column, row) without duplicates; Point compares by value, so
        /// Contains and Remove work with freshly built points.
        /// </summary>
        List<Point> _selectedCells;

        /// <summary>
        /// A new dialog is created for each right-button release that ends a selection.
        /// </summary>
        IDChangeDialog _IDChangeDialog;
        #endregion

        #region Constructor

        public Capture96Table()
        {
            InitializeComponent();
            // Builds the default matrix that SetMeasurementField copies into until InitializeTable
            // swaps in the caller's array.
            Measurement.InitFieldMatrix(ref _fieldMatrix);
            _selectedCells = new List<Point>();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Each call replaces all children and rebuilds every Border with new event handlers, so
        /// calling it again does not stack handlers on old Borders.
        /// </summary>
        public void InitializeTable(MeasurementField[][] measurementFieldMatrix)
        {
            this._grid_valueTable.Children.Clear();
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 12; x++)
                {
                    Border b = new Border();
                    _borderMatrix[x, y] = b;
                    b.MouseEnter += new MouseEventHandler(border_MouseEnter);
                    b.MouseLeave += new MouseEventHandler(border_MouseLeave);
                    b.HorizontalAlignment = HorizontalAlignment.Stretch;
                    b.VerticalAlignment = VerticalAlignment.Stretch;
                    b.BorderThickness = new Thickness(1);
                    b.BorderBrush = null;
                    
                    Grid.SetColumn(b, x);
                    Grid.SetRow(b, y);
                    this._grid_valueTable.Children.Add(b);

                    // Copies the field into the constructor's matrix and draws it; that copy is
                    // dropped once _fieldMatrix is reassigned below.
                    SetMeasurementField(measurementFieldMatrix[x][y], x, y);
                }
            }
            // Assigned only after the loop, because SetMeasurementField has to write into the old
            // matrix while the loop runs.
            this._fieldMatrix = measurementFieldMatrix;
        }

        /// <summary>
        /// Draws method fields by wrapping each one in a MeasurementField; _fieldMatrix keeps the
        /// control's own objects, and _methodFieldMatrix is kept so that ID changes reach both.
        /// </summary>
        public void InitializeTable(MethodField[][] methodFieldMatrix)
        {
            this._methodFieldMatrix = methodFieldMatrix;
            this._grid_valueTable.Children.Clear();
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 12; x++)
                {
                    Border b = new Border();
                    _borderMatrix[x, y] = b;
                    b.MouseEnter += new MouseEventHandler(border_MouseEnter);
                    b.MouseLeave += new MouseEventHandler(border_MouseLeave);
                    b.HorizontalAlignment = HorizontalAlignment.Stretch;
                    b.VerticalAlignment = VerticalAlignment.Stretch;
                    b.BorderThickness = new Thickness(1);
                    b.BorderBrush = null;

                    Grid.SetColumn(b, x);
                    Grid.SetRow(b, y);
                    this._grid_valueTable.Children.Add(b);

                    SetMeasurementField(new MeasurementField(methodFieldMatrix[x][y]), x, y);
                }
            }

        }
        #endregion

        #region Field Updater

        /// <summary>
        /// BeginInvoke queues the event at one priority, so a leave for one cell and an enter for
        /// the next reach subscribers in that order.
        /// </summary>
        private void FieldMagnifierEvent(object sender, FieldMagnifierEventArgs e)
        {
            if (FieldMagnifierChanged != null)
            {
                object[] args = { this, e };
                this.Dispatcher.BeginInvoke(FieldMagnifierChanged, args);
            }
        }
        #endregion

        #region Cell selector (rightclick)

        /// <summary>
        /// A second press while a drag is running is ignored. The anchor is stored before
        /// ProcessMousePosition so that the first call selects the single cell under the pointer.
        /// </summary>
        private void _grid_cells_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (_gridCellsSelectionFlag)
                return;
            _gridCellsSelectionFlag = true;
            _mouseDownPosition = e.GetPosition(this._grid_cells);
            ProcessMousePosition(sender, e);
        }

        /// <summary>
        /// The flag is set only by a left press and cleared by a left release, so the dialog opens
        /// only when the right button is released while a left drag is still running. The flag is
        /// cleared before the modal dialog opens.
        /// </summary>
        private void _userControl_capture96Table_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_gridCellsSelectionFlag)
                return; // no selection was made
            _IDChangeDialog = new IDChangeDialog();
            _gridCellsSelectionFlag = false;
            // has to be done, to hinder leftMouseDown
            bool? result = _IDChangeDialog.ShowDialog();

            // OK writes the dialog's ID into every selected cell and redraws it; cancel only
            // redraws, which removes the highlight. CellSelectionChanged is not raised on either
            // path.
            if (result.GetValueOrDefault())
            {
                foreach (Point b in _selectedCells)
                {
                    _fieldMatrix[(int)b.X][(int)b.Y].FieldID = _IDChangeDialog.IDfield;
                    if (_methodFieldMatrix != null)
                        _methodFieldMatrix[(int)b.X][(int)b.Y].FieldID = _IDChangeDialog.IDfield;
                    // Redrawing from the stored field restores the field-type background and shows
                    // the new ID in place of the index.
                    UpdateVisualField(_fieldMatrix[(int)b.X][(int)b.Y], (int)b.X, (int)b.Y);
                }
            }
            else
                foreach (Point b in _selectedCells)
                    UpdateVisualField(_fieldMatrix[(int)b.X][(int)b.Y], (int)b.X, (int)b.Y);
            // The list is shared with ProcessMousePosition, so it must be emptied before the next
            // drag starts.
            _selectedCells.Clear();
        }


        /// <summary>
        /// Raises the event before the cells are redrawn and the list is cleared, so handlers see
        /// the full selection.
        /// </summary>
        private void _userControl_capture96Table_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_gridCellsSelectionFlag)
                return;
            _gridCellsSelectionFlag = false;
            CellSelectionChangedEvent(_selectedCells);
            foreach (Point b in _selectedCells)
            {
                UpdateVisualField(_fieldMatrix[(int)b.X][(int)b.Y], (int)b.X, (int)b.Y);
            }
            _selectedCells.Clear();
        }

        /// <summary>
        /// Moves without a running drag are ignored; during a drag each move recomputes the
        /// rectangle.
        /// </summary>
        private void _grid_cells_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!_gridCellsSelectionFlag)
                return;
            ProcessMousePosition(sender, e);
        }

        /// <summary>
        /// Maps the anchor and the pointer to column and row numbers by scaling and truncating.
        /// With width 600, anchor x 130 gives 12*130/600 = 2.6, so column 2, and pointer x 420
        /// gives 8.4, so column 8. iBegin takes the larger (8) and iEnd the smaller (2), so columns
        /// 2 to 8 are selected inclusively. Rows work the same way with 8 and the height.
        /// </summary>
        private void ProcessMousePosition(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point p = e.GetPosition((UIElement)sender);
            int iBegin = 0;
            int iEnd = 0;
            double i0 = (12.0 * _mouseDownPosition.X / this._grid_cells.ActualWidth);
            double ix = (12.0 * p.X / this._grid_cells.ActualWidth);
            if (i0 > ix)
            {
                iBegin = (int)i0;
                iEnd = (int)ix;
            }
            else
            {
                iBegin = (int)ix;
                iEnd = (int)i0;
            }

            int yBegin = 0;
            int yEnd = 0;
            double y0 = (8 * _mouseDownPosition.Y / this._grid_cells.ActualHeight);
            double yx = (8 * p.Y / this._grid_cells.ActualHeight);
            if (y0 > yx)
            {
                yBegin = (int)y0;
                yEnd = (int)yx;
            }
            else
            {
                yBegin = (int)yx;
                yEnd = (int)y0;
            }

            // Highlight the currently selected block.
            foreach (Border b in this._borderMatrix)
            {
                // Each Border's position is read from its Grid attached properties, which
                // InitializeTable set to its matrix indexes.
                int row = (int)b.GetValue(Grid.RowProperty);
                int column = (int)b.GetValue(Grid.ColumnProperty);

                // Inclusive bounds; a pointer dragged past the grid edge gives an index outside
                // 0–11 or 0–7, which just clamps the rectangle to the existing cells.
                if ((column <= iBegin) && (column >= iEnd) && (row <= yBegin) && (row >= yEnd))
                {
                    // Only cells that newly enter the rectangle are added and painted, so the list
                    // holds no duplicates.
                    if (!_selectedCells.Contains(new Point(column, row)))
                    {
                        _selectedCells.Add(new Point(column, row));
                        _borderMatrix[column, row].Background = Brushes.DeepSkyBlue;
                        
                    }
                }
                else
                {
                    if (_selectedCells.Contains(new Point(column, row)))
                    {
                        _selectedCells.Remove(new Point(column, row));
                        // A cell that leaves the rectangle gets its field-type background back;
                        // its labels were never changed, so no full redraw is needed.
                        _borderMatrix[column, row].Background = ConvertFieldTypeToFieldTypeColor(_fieldMatrix[column][row].FieldTypeHandle).BackgroundColor;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike FieldMagnifierEvent, this fires synchronously, because the caller clears the list
        /// right after.
        /// </summary>
        private void CellSelectionChangedEvent(List<Point> selectedCells)
        {
            if (CellSelectionChanged != null)
            {
                CellSelectionChanged(this, selectedCells);
            }
        }
        #endregion

        #region Border changer
        /// <summary>
        /// Copies the given field into the stored cell through CloneMethodField, then draws the
        /// given field, not the stored copy.
        /// </summary>
        public void SetMeasurementField(MeasurementField measurementField, int column, int row)
        {
            this._fieldMatrix[column][row].CloneMethodField(measurementField);
            UpdateVisualField(measurementField, column, row);
        }
        /// <summary>
        /// Copies only type, index and ID into the stored cell and leaves its other properties as
        /// they were. A MeasurementField argument binds to the other overload, so this one is
        /// reached only with a MethodField.
        /// </summary>
        public void UpdateVisualField(MethodField methodField, int x, int y)
        {
            this._fieldMatrix[x][y].FieldTypeHandle = methodField.FieldTypeHandle;
            this._fieldMatrix[x][y].IndexHandle = methodField.IndexHandle;
            this._fieldMatrix[x][y].FieldID = methodField.FieldID;
            UpdateVisualField(this._fieldMatrix[x][y], x, y);
        }

        /// <summary>
        /// Redraws all 96 cells from the stored matrix.
        /// </summary>
        public void ReloadFields()
        {
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 12; x++)
                {
                    UpdateVisualField(_fieldMatrix[x][y], x, y);
                }
            }
        }

        /// <summary>
        /// Each call replaces the Border's child with a new Grid, so old labels are thrown away,
        /// not updated.
        /// </summary>
        public void UpdateVisualField(MeasurementField measurementField, int x, int y)
        {
            _borderMatrix[x, y].Background = ConvertFieldTypeToFieldTypeColor(measurementField.FieldTypeHandle).BackgroundColor;

            // add new grid
            Grid g = new Grid();
            _borderMatrix[x, y].Child = g;
            g.VerticalAlignment = VerticalAlignment.Stretch;
            g.HorizontalAlignment = HorizontalAlignment.Stretch;
            g.Background = null;
            AddDataLabelsToDataGrid(measurementField, g);
        }

        /// <summary>
        /// Rebuilds the cell's details by parsing the text of its labels, found by their Tag. Index
        /// is skipped and stays 0, and labels missing from the current layout leave their defaults.
        /// The Grid cast holds because UpdateVisualField is the only code shown that sets a
        /// Border's child.
        /// </summary>
        void border_MouseEnter(object sender, MouseEventArgs e)
        {
            Border b = (Border)sender;
            Grid g = (Grid)b.Child;
            FieldMagnifierEventArgs fieldMagnifierEventArgs = new FieldMagnifierEventArgs();

            foreach (Label l in g.Children)
            {
                switch (l.Tag.ToString())
                {
                    case "Value":
                        {
                            fieldMagnifierEventArgs.Value = Convert.ToDouble(l.Content);
                            break;
                        }
                    case "FieldType":
                        {
                            // Round-trips because the type label holds FieldTypeHandle.ToString().
                            fieldMagnifierEventArgs.FieldTypeHandle = (FieldType)System.Enum.Parse(typeof(FieldType), l.Content.ToString());
                            break;
                        }
                    case "Index":
                        {
                            break;
                        }
                    case "Information":
                        {
                            fieldMagnifierEventArgs.Information = l.Content.ToString();
                            break;
                        }
                }
            }
            this.FieldMagnifierEvent(sender, fieldMagnifierEventArgs);
        }

        /// <summary>
        /// Sends the no-hover values described on FieldMagnifierEventArgs through the same
        /// dispatcher queue as the enter event.
        /// </summary>
        void border_MouseLeave(object sender, MouseEventArgs e)
        {
            Border b = (Border)sender;
            Grid g = (Grid)b.Child;
            FieldMagnifierEventArgs fieldMagnifierEventArgs = new FieldMagnifierEventArgs();

            fieldMagnifierEventArgs.Value = -1.0;
            fieldMagnifierEventArgs.FieldTypeHandle = FieldType.undefiend;
            fieldMagnifierEventArgs.Index = -1;
            fieldMagnifierEventArgs.Information = null;

            this.FieldMagnifierEvent(sender, fieldMagnifierEventArgs);
        }
        #endregion

        #region Data labels
        /// <summary>
        /// The branches are tried in order, and the first one CheckGivenConstellation accepts
        /// decides the layout. The true flags of each branch match the labels it shows: type,
        /// index, value, information. If no branch matches, the cell shows only its background
        /// colour.
        /// </summary>
        private void AddDataLabelsToDataGrid(MeasurementField measurementField, Grid grid)
        {
            // The text colour comes from the same FieldTypeColor as the Border background, so text
            // and background are paired per type.
            Brush fieldTypeColor = ConvertFieldTypeToFieldTypeColor(measurementField.FieldTypeHandle).ForeColor;

            Label label_type;
            Label label_index;
            Label label_value;
            Label label_information;
            SetupGridDataLabels(fieldTypeColor, out label_type, out label_index, out label_value, out label_information);

            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();

            // --- --- All attributes --- --- ///
            if (measurementField.CheckGivenConstellation(true, true, true, true))
            {
                // Three rows by two columns: type on the left and ID or index on the right in row
                // 0, then value and information each spanning both columns.
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.Children.Add(label_type);
                grid.Children.Add(label_index);
                grid.Children.Add(label_value);
                grid.Children.Add(label_information);

                label_type.Content = measurementField.FieldTypeHandle.ToString();
                Grid.SetColumn(label_type, 0);
                Grid.SetRow(label_type, 0);
                // A non-empty FieldID, for example one set through the ID dialog, is shown in
                // place of the numeric index.
                if (measurementField.FieldID == null || (measurementField.FieldID.Equals("")))
                {
                    label_index.Content = measurementField.IndexHandle.ToString();
                    Grid.SetColumn(label_index, 1);
                    Grid.SetRow(label_index, 0);
                }
                else
                {
                    label_index.Content = measurementField.FieldID;
                    Grid.SetColumn(label_index, 1);
                    Grid.SetRow(label_index, 0);
                }
                label_value.Content = measurementField.Value_combinedString;
                Grid.SetColumnSpan(label_value, 2);
                Grid.SetRow(label_value, 1);
                // Long information text is cut to 100 characters, and the magnifier receives this
                // cut text.
                label_information.Content = SmallString(measurementField.AdditionalInformation.ToString());
                Grid.SetColumnSpan(label_information, 2);
                Grid.SetRow(label_information, 2);
            }
            else if (measurementField.CheckGivenConstellation(true, true, true, false))
            {
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.Children.Add(label_type);
                grid.Children.Add(label_index);
                grid.Children.Add(label_value);

                label_type.Content = measurementField.FieldTypeHandle.ToString();
                Grid.SetColumn(label_type, 0);
                Grid.SetRow(label_type, 0);
                if (measurementField.FieldID == null || (measurementField.FieldID.Equals("")))
                {
                    label_index.Content = measurementField.IndexHandle.ToString();
                    Grid.SetColumn(label_index, 1);
                    Grid.SetRow(label_index, 0);
                }
                else
                {
                    label_index.Content = measurementField.FieldID;
                    Grid.SetColumn(label_index, 1);
                    Grid.SetRow(label_index, 0);
                }
                label_value.Content = measurementField.Value_combinedString;
                Grid.SetColumnSpan(label_value, 2);
                Grid.SetRow(label_value, 1);
            }
            else if (measurementField.CheckGivenConstellation(true, true, false, false))
            {
                // No column definitions, so type and index are stacked in two full-width rows.
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                grid.Children.Add(label_type);
                grid.Children.Add(label_index);

                label_type.Content = measurementField.FieldTypeHandle.ToString();
                Grid.SetRow(label_type, 0);
                if (measurementField.FieldID == null || (measurementField.FieldID.Equals("")))
                {
                    label_index.Content = measurementField.IndexHandle.ToString();
                    Grid.SetRow(label_index, 1);
                }
                else
                {
                    label_index.Content = measurementField.FieldID;
                    Grid.SetRow(label_index, 1);
                }

            }
            else if (measurementField.CheckGivenConstellation(true, false, false, false))
            {
                // With no row or column definitions, the single label fills the whole cell.
                grid.Children.Add(label_type);
                label_type.Content = measurementField.FieldTypeHandle.ToString();
            }
            else if (measurementField.CheckGivenConstellation(false, false, true, false))
            {
                grid.Children.Add(label_value);
                label_value.Content = measurementField.Value_combinedString;
            }
            else if (measurementField.CheckGivenConstellation(true, false, true, false))
            {
                // Three rows are defined but only rows 0 and 1 are used, so type and value fill
                // the upper two thirds and the last row stays empty.
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                grid.RowDefinitions.Add(new RowDefinition());
                grid.Children.Add(label_type);
                grid.Children.Add(label_value);
                label_type.Content = measurementField.FieldTypeHandle.ToString();
                Grid.SetRow(label_type, 0);
                label_value.Content = measurementField.Value_combinedString;
                Grid.SetRow(label_value, 1);
            }
        }

        #region Datalabel assisting functions

        /// <summary>
        /// The Tags set here are the strings border_MouseEnter switches on; renaming one silently
        /// drops that value from the magnifier.
        /// </summary>
        private void SetupGridDataLabels(Brush labelForeColor,
                                        out Label label_type,
                                        out Label label_index,
                                        out Label label_value,
                                        out Label label_information)
        {
            label_type = CreateLabelForVisualField(labelForeColor, 12);
            label_type.Tag = "FieldType";

            label_index = CreateLabelForVisualField(labelForeColor, 12);
            label_index.Tag = "Index";
            label_index.FontStyle = FontStyles.Italic;

            label_value = CreateLabelForVisualField(labelForeColor, 12);
            label_value.Tag = "Value";
            label_value.FontWeight = FontWeights.Bold;

            label_information = CreateLabelForVisualField(labelForeColor, 12);
            label_information.Tag = "Information";
            label_information.Padding = new Thickness(10.0, 0.0, 10.0, 0.0);
        }

        /// <summary>
        /// Keeps at most the first 100 characters: a 150-character text comes back as its first
        /// 100, and shorter text is returned unchanged.
        /// </summary>
        private string SmallString(string text)
        {
            int maxLenght = 100;
            if (text.Length > maxLenght)
                return text.Substring(0, maxLenght);
            else
                return text;
        }

        /// <summary>
        /// IsHitTestVisible is false, so the labels take no pointer input and clicks and drags
        /// reach the elements under them.
        /// </summary>
        private Label CreateLabelForVisualField(Brush foreColor, int fontSize)
        {
            return new Label()
            {
                FontSize = fontSize,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                BorderThickness = new Thickness(0),
                IsHitTestVisible = false,
                Foreground = foreColor                
            };
        }

        /// <summary>
        /// Maps each listed FieldType to a shared brush pair held in MarkDialog's static fields;
        /// every other value, undefiend included, falls to the default pair.
        /// </summary>
        public FieldTypeColor ConvertFieldTypeToFieldTypeColor(FieldType fieldType)
        {
            switch (fieldType)
            {
                case FieldType.S:
                    return MarkDialog.fieldBrush_S;
                case FieldType.LPOS:
                    return MarkDialog.fieldBrush_LPOS;
                case FieldType.POS:
                    return MarkDialog.fieldBrush_POS;
                case FieldType.HPOS:
                    return MarkDialog.fieldBrush_HPOS;
                case FieldType.LNEG:
                    return MarkDialog.fieldBrush_LNEG;
                case FieldType.NEG:
                    return MarkDialog.fieldBrush_NEG;
                case FieldType.HNEG:
                    return MarkDialog.fieldBrush_HNEG;
                case FieldType.BLK:
                    return MarkDialog.fieldBrush_BLK;
                case FieldType.CUT:
                    return MarkDialog.fieldBrush_CUT;
                default:
                    return MarkDialog.fieldBrush_undefiend;
            }
        }
        #endregion

        #endregion
    }
}
