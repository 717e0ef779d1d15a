/*
 * Lets the user build, open and save a Method by marking cells of a well grid and by setting
 * measurement options. When a cell selection in the table is made, MarkDialog opens, and the
 * chosen mark type sends the cells to one of four ProcessIndexing methods. Each of these releases
 * the old index of every overwritten cell through DecreaseIndexLockBasedOnType, takes a new field
 * from GetMethodFieldBasedOnFieldType, and copies it into _method.MethodFieldMatrix and into the
 * table. Two 96-slot usage lists are shared by these methods, and SetupContent must rebuild them
 * from the matrix whenever _method is replaced. Combo boxes and check boxes write straight into
 * _method.MeasurementSettingsRef, while an optional advanced settings window is kept in step
 * through reload calls and two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Diagnostics;
using Microsoft.Win32;
using Capture96Classes;

namespace Capture96
{
    /// <summary>
    /// Interaction logic for MethodWindow.xaml
    /// </summary>
    public partial class MethodWindow : Window
    {
        /// <summary>
        /// Null while the advanced settings window is not open; the Closed handler resets it, so
        /// each reload call below checks for null first.
        /// </summary>
        private MethodAdvancedSettingsWindow _methodAdvancedSettingsWindow;
        /// <summary>
        /// The most recent MarkDialog. It is kept as a field because GetMethodFieldBasedOnFieldType
        /// reads its FieldTypeHandle, so it must be assigned before any ProcessIndexing method
        /// runs.
        /// </summary>
        private MarkDialog _markDialog;
        
        /// <summary>
        /// The Method being edited. New and Open replace it as a whole and then call SetupContent.
        /// </summary>
        Method _method; 
        /// <summary>
        /// Slot i counts the wells that use patient index i+1, with QN and QV sharing
        /// these indices. A slot of 0 marks the index as free to hand out.
        /// </summary>
        private List<int> _patientIndexList; 
        /// <summary>
        /// Slot i counts the S wells that use concentration index i+1. Each index in use has
        /// a Concentration named "S" plus the index in _method.ConcentrationList.
        /// </summary>
        private List<int> _concentrationIndexList; 

        public MethodWindow()
        {
            InitializeComponent();
            // Items are the strings "0" to "999", so SetupContent selects by matching
            // ShakeTime_secs.ToString(). A stored time outside 0 to 999 matches no item.
            for (int i = 0; i < 1000; i++) _comboBox_shakeLength.Items.Add(i.ToString());

            _method = new Method();
            
            _patientIndexList = new List<int>();
            _concentrationIndexList = new List<int>();

            // Runs after both lists exist, because SetupContent fills them.
            SetupContent();

            _capture96Table_main.CellSelectionChanged += new Capture96Table.dCellSelectionChanged(_capture96Table_main_CellSelectionChanged);
         }

        private void SetupContent()
        {
            // Resets both lists to 96 zeros, which marks every index as free, before recounting
            // from the matrix. Because there are 96 slots, at most 96 distinct patient and 96
            // distinct concentration indices can be handed out.
            _patientIndexList.Clear();
            _concentrationIndexList.Clear();
            for (int i = 0; i < 96; i++)
            {
                _patientIndexList.Add(0);
                _concentrationIndexList.Add(0);
            }

            InitializeIndexLists();

            _comboBox_measFilter.SelectedIndex = _comboBox_measFilter.Items.IndexOf(_method.MeasurementSettingsRef.MeasFilter.ToString());
            // Falls back to the first filter when the stored MeasFilter is not one of the combo's
            // items.
            _comboBox_measFilter.SelectedIndex = _comboBox_measFilter.SelectedIndex < 0 ? 0 : _comboBox_measFilter.SelectedIndex;
            _comboBox_refFilter.SelectedIndex = _comboBox_refFilter.Items.IndexOf(_method.MeasurementSettingsRef.RefFilter.ToString());

            _comboBox_shakeLength.SelectedItem = _method.MeasurementSettingsRef.ShakeTime_secs.ToString();
            _comboBox_shakeMode.SelectedIndex = Convert.ToInt32(_method.MeasurementSettingsRef.ShakeModeHandle);

            _checkBoxSP.IsChecked = _method.MeasurementSettingsRef.IsSP;
            _checkBoxTiter.IsChecked = _method.MeasurementSettingsRef.IsTiter;

            _capture96Table_main.InitializeTable(_method.MethodFieldMatrix);

            _textBox_information_selection.Visibility = Visibility.Visible;
            _label_concentrationCount.Content = _method.ConcentrationList.Count.ToString();
            // Shows half the cut-off count, minus one entry once there are more than two: 5
            // entries give 2, 2 give 1, and 1 gives 0.5.
            _label_cutOffCount.Content = _method.CutOffList.Count > 2 ? (_method.CutOffList.Count - 1) / 2.0 : _method.CutOffList.Count / 2.0;


            if (_methodAdvancedSettingsWindow != null)
                _methodAdvancedSettingsWindow.ReloadFromMethod();
        }

        private void InitializeIndexLists()
        {
            // The outer array length is taken as the x extent and the inner length as the y
            // extent. The loops below name them the other way round but still visit every cell
            // exactly once.
            int toX = _method.MethodFieldMatrix.Length;
            int toY = _method.MethodFieldMatrix[0].Length;

            FieldType fieldType;
            int indexHandle;

            for (int x = 0; x < toY; x++)
            {
                for (int y = 0; y < toX; y++)
                {
                    indexHandle = _method.MethodFieldMatrix[y][x].IndexHandle;
                    // Cells whose type takes no index carry -1 and are skipped. Index h is counted
                    // in slot h-1.
                    if (indexHandle <= 0) continue;

                    fieldType = _method.MethodFieldMatrix[y][x].FieldTypeHandle;

                    if (fieldType == FieldType.S) _concentrationIndexList[indexHandle - 1]++;
                    else if (fieldType == FieldType.QN) _patientIndexList[indexHandle - 1]++;
                    else if (fieldType == FieldType.QV) _patientIndexList[indexHandle - 1]++;
                }
            }
        }

        private void _capture96Table_main_CellSelectionChanged(object sender, List<Point> selectedCells)
        {
            // An empty selection opens no dialog.
            if (selectedCells.Count <= 0) return;

             // A fresh dialog is created per selection and kept in _markDialog for
             // GetMethodFieldBasedOnFieldType.
             _markDialog = new MarkDialog();
            _markDialog.Owner = this;

            bool? result = _markDialog.ShowDialog();

            if (result == true)
            {
                switch (_markDialog.MarkTypeHandle)
                {
                    case MarkType.allTheSame:
                        {
                            ProcessIndexingMarkTypeAllTheSame(selectedCells, _markDialog.FieldTypeHandle, _markDialog.IDfield);
                            break;
                        }
                    case MarkType.oneNumbered:
                        {
                            ProcessIndexingMarkTypeOneNumbered(CreateMarkMatrixFromSelectionList(selectedCells), _markDialog.FieldTypeHandle, _markDialog.IDfield);
                            break;
                        }
                    case MarkType.twoNumbered_horizontally:
                        {
                            ProcessIndexingMarkTypeTwoNumberedH(CreateMarkMatrixFromSelectionList(selectedCells), _markDialog.FieldTypeHandle, _markDialog.IDfield);
                            break;
                        }
                    case MarkType.twoNumbered_vertically:
                        {
                            ProcessIndexingMarkTypeTwoNumberedV(CreateMarkMatrixFromSelectionList(selectedCells), _markDialog.FieldTypeHandle, _markDialog.IDfield);
                            break;
                        }
                }
            }
            // Runs even when the dialog was cancelled, refreshing the concentration views from
            // _method.
            if (_methodAdvancedSettingsWindow != null) 
                _methodAdvancedSettingsWindow.ReloadConcentrationListFromMethod();

            _label_concentrationCount.Content = _method.ConcentrationList.Count.ToString();
        }

        /// <summary>
        /// Turns the point list into a grid sized like MethodFieldMatrix, with Point.X as the outer
        /// index. Every cell starts unselected and not read-only, so the pairing methods begin with
        /// no cell consumed.
        /// </summary>
        private MarkMatrixField[,] CreateMarkMatrixFromSelectionList(List<Point> selectedCells)
        {
            int toX = _method.MethodFieldMatrix.Length;
            int toY = _method.MethodFieldMatrix[0].Length;

            MarkMatrixField[,] markMatrix = new MarkMatrixField[toX, toY];

            for (int y = 0; y < toY; y++)
            {
                for (int x = 0; x < toX; x++)
                {
                    markMatrix[x, y] = new MarkMatrixField(false, false);

                    // Linear scan of the selection for each cell: fine for a 96-cell grid, but the
                    // cost is the product of cell count and selection size.
                    foreach (Point selectedPoint in selectedCells)
                    {
                        if (selectedPoint.X == x && selectedPoint.Y == y)
                        {
                            markMatrix[x, y].IsSelected = true;
                            break;
                        }
                    }
                }
            }

            return markMatrix;
        }

        /// <summary>
        /// Gives every selected cell one shared field, with a single index whose usage count equals
        /// the number of cells. Example: three QN cells all on patient index 1 drop slot 0 from 3
        /// to 0, and the new field then claims that lowest free slot again with a count of 3.
        /// </summary>
        private void ProcessIndexingMarkTypeAllTheSame(List<Point> selectedCells, FieldType fieldType, string IDfield)
        {
            MethodField newMethodField;
            int x, y;

            foreach (Point cell in selectedCells)
            {
                DecreaseIndexLockBasedOnType(_method.MethodFieldMatrix[(int)cell.X][(int)cell.Y]);
            }

            // All old indices are released before the new one is taken, so an index freed by this
            // very selection can be reused. Reversing the order would skip it.
            newMethodField = GetMethodFieldBasedOnFieldType(fieldType, selectedCells.Count, IDfield);

            foreach (Point cell in selectedCells)
            {
                x = (int)cell.X;
                y = (int)cell.Y;

                _method.MethodFieldMatrix[x][y].CloneMethodField(newMethodField);
                _capture96Table_main.UpdateVisualField(_method.MethodFieldMatrix[x][y], x, y);
            }
        }
        
        /// <summary>
        /// Gives each selected cell its own field with a usage count of 1. Cells are numbered with
        /// x as the outer loop, so indices run along y first. A cell's old index is freed just
        /// before its new one is taken, so it may get the same number back.
        /// </summary>
        private void ProcessIndexingMarkTypeOneNumbered(MarkMatrixField[,] markMatrix, FieldType fieldType, string IDfield)
        {
            int toX = _method.MethodFieldMatrix.Length;
            int toY = _method.MethodFieldMatrix[0].Length;

            for (int x = 0; x < toX; x++)
            {
                for (int y = 0; y < toY; y++)
                {
                    if (markMatrix[x, y].IsSelected)
                    {
                        DecreaseIndexLockBasedOnType(_method.MethodFieldMatrix[x][y]);

                        MethodField newMethodField = GetMethodFieldBasedOnFieldType(fieldType, 1, IDfield);

                        _method.MethodFieldMatrix[x][y].CloneMethodField(newMethodField);
                        _capture96Table_main.UpdateVisualField(_method.MethodFieldMatrix[x][y], x, y);
                    }
                }
            }
        }

        /// <summary>
        /// Pairs each selected cell (x, y) with its neighbour (x+1, y), and the pair shares one
        /// index with a count of 2. The neighbour is overwritten even if it was not selected.
        /// Example: selecting x = 0 to 3 on one y gives the pairs (0,1) and (2,3).
        /// </summary>
        private void ProcessIndexingMarkTypeTwoNumberedH(MarkMatrixField[,] markMatrix, FieldType fieldType, string IDfield)
        {
            int toX = _method.MethodFieldMatrix.Length;
            int toY = _method.MethodFieldMatrix[0].Length;

            for (int x = 0; x < toX; x++)
            {
                // The last x can only be a partner, never the start of a pair, so a selected cell
                // there that was not consumed stays unchanged.
                if (x == toX - 1) return;
                for (int y = 0; y < toY; y++)
                {
                    if (!markMatrix[x, y].IsReadOnly && markMatrix[x, y].IsSelected)
                    {
                        DecreaseIndexLockBasedOnType(_method.MethodFieldMatrix[x][y]);
                        DecreaseIndexLockBasedOnType(_method.MethodFieldMatrix[x + 1][y]);

                        // Marks the partner so the loop does not start a second pair on it when x
                        // reaches it.
                        markMatrix[x + 1, y].IsReadOnly = true;

                        MethodField newMethodField = GetMethodFieldBasedOnFieldType(fieldType, 2, IDfield);

                        _method.MethodFieldMatrix[x][y].CloneMethodField(newMethodField);
                        _method.MethodFieldMatrix[x + 1][y].CloneMethodField(newMethodField);

                        _capture96Table_main.UpdateVisualField(_method.MethodFieldMatrix[x][y], x, y);
                        _capture96Table_main.UpdateVisualField(_method.MethodFieldMatrix[x + 1][y], x + 1, y);
                    }
                }
            }
        }

        /// <summary>
        /// Same pairing as ProcessIndexingMarkTypeTwoNumberedH, but along y: (x, y) is paired with
        /// (x, y+1).
        /// </summary>
        private void ProcessIndexingMarkTypeTwoNumberedV(MarkMatrixField[,] markMatrix, FieldType fieldType, string IDfield)
        {
            int toX = _method.MethodFieldMatrix.Length;
            int toY = _method.MethodFieldMatrix[0].Length;

            for (int x = 0; x < toX; x++)
            {
                for (int y = 0; y < toY; y++)
                {
                    // The last y of each x is never the start of a pair.
                    if (y == toY - 1) break;

                    if (!markMatrix[x, y].IsReadOnly && markMatrix[x, y].IsSelected)
                    {
                        DecreaseIndexLockBasedOnType(_method.MethodFieldMatrix[x][y]);
                        DecreaseIndexLockBasedOnType(_method.MethodFieldMatrix[x][y + 1]);

                        markMatrix[x, y + 1].IsReadOnly = true;

                        MethodField newMethodField = GetMethodFieldBasedOnFieldType(fieldType, 2, IDfield);

                        _method.MethodFieldMatrix[x][y].CloneMethodField(newMethodField);
                        _method.MethodFieldMatrix[x][y + 1].CloneMethodField(newMethodField);

                        _capture96Table_main.UpdateVisualField(_method.MethodFieldMatrix[x][y], x, y);
                        _capture96Table_main.UpdateVisualField(_method.MethodFieldMatrix[x][y], x, y + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the field that is copied into marked cells. QN and QV take a patient index, S
        /// takes a concentration index, and every other type gets -1. countOnLock becomes the
        /// index's usage count, which must equal the number of cells the field will be copied into.
        /// </summary>
        private MethodField GetMethodFieldBasedOnFieldType(FieldType fieldType, int countOnLock, string FieldID)
        {
            MethodField methodField;

            // The branch is chosen from _markDialog.FieldTypeHandle rather than the fieldType
            // argument; every caller passes that same value.
            if (_markDialog.FieldTypeHandle == FieldType.QN || _markDialog.FieldTypeHandle == FieldType.QV)
                methodField = new MethodField(fieldType, GetCurrentPatientIndexAndIncreaseLock(countOnLock), FieldID);
            else if (_markDialog.FieldTypeHandle == FieldType.S)
            {
                methodField = new MethodField(fieldType, GetCurrentConcentrationIndexAndIncreaseLock(countOnLock), FieldID);
                // Each S index gets a Concentration named "S" plus the index, such as "S3".
                // DecreaseIndexLockBasedOnType later finds it by this exact name.
                _method.ConcentrationList.Add(new Concentration("S" + methodField.IndexHandle.ToString()));

                if (_methodAdvancedSettingsWindow != null) _methodAdvancedSettingsWindow.ReloadConcentrationListFromMethod();
            }
            else methodField = new MethodField(_markDialog.FieldTypeHandle, -1, FieldID);

            return methodField;
        }

        /// <summary>
        /// Undoes one cell's share of its index before the cell is overwritten. QN and QV decrement
        /// the patient count. S decrements the concentration count and, once that count reaches
        /// zero, removes the matching Concentration so that the list holds only indices still in
        /// use.
        /// </summary>
        private void DecreaseIndexLockBasedOnType(MethodField methodField_toOveride)
        {
            if (methodField_toOveride.IndexHandle > 0)
            {
                int listIndex = methodField_toOveride.IndexHandle - 1;
                if ((methodField_toOveride.FieldTypeHandle == FieldType.QN) || (methodField_toOveride.FieldTypeHandle == FieldType.QV))
                {
                    _patientIndexList[listIndex] = _patientIndexList[listIndex] - 1;
                }
                else if (methodField_toOveride.FieldTypeHandle == FieldType.S)
                {
                    _concentrationIndexList[listIndex] = _concentrationIndexList[listIndex] - 1;
                    if(_concentrationIndexList[listIndex] <= 0)                    
                    {
                        // Relies on the "S" plus index Concentration being present. FindIndex
                        // yields -1 otherwise, and RemoveAt(-1) throws.
                        _method.ConcentrationList.RemoveAt(_method.ConcentrationList.FindIndex(element => element.Name == "S" + methodField_toOveride.IndexHandle));
                        if (_methodAdvancedSettingsWindow != null) _methodAdvancedSettingsWindow.ReloadConcentrationListFromMethod();                        
                    }
                }
            }
        }

        /// <summary>
        /// Hands out the lowest free slot and stores countOnLock in it as the usage count,
        /// returning the 1-based index. Example: counts [2, 0, 1, ...] give slot 1, so the result
        /// is 2. With no free slot, -2 + 1 yields -1.
        /// </summary>
        private int GetCurrentPatientIndexAndIncreaseLock(int countOnLock)
        {
            int currentIndex = -2;

            if (_patientIndexList.Contains(0))
            {
                currentIndex = _patientIndexList.IndexOf(0);
                _patientIndexList[currentIndex] = countOnLock;
            }

            return currentIndex + 1;
        }

        /// <summary>
        /// Same as GetCurrentPatientIndexAndIncreaseLock, applied to the concentration list.
        /// </summary>
        private int GetCurrentConcentrationIndexAndIncreaseLock(int countOnLock)
        {
            int currentIndex = -2;

            if (_concentrationIndexList.Contains(0))
            {
                currentIndex = _concentrationIndexList.IndexOf(0);
                _concentrationIndexList[currentIndex] = countOnLock;
            }

            return currentIndex + 1;
        }

        private void _button_new_Click(object sender, RoutedEventArgs e)
        {
            _method = new Method();
            // SetupContent recounts the index lists and reloads every control from the blank
            // Method.
            SetupContent();
        }

        private void _button_open_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = this.FindResource("methodFilter").ToString();
                dialog.InitialDirectory = Ledetect96.GetMethodsDefaultDirectoryPath("");

                if (dialog.ShowDialog() == true)
                {
                    // The loaded method replaces _method only after deserialization succeeds. Any
                    // exception leaves the current method in place and shows its message.
                    _method = (Method)Serializer.DeserializeObjectFromFile(dialog.FileName, typeof(Method));
                    SetupContent();

                    // Hides the selection hint after a file is opened.
                    _textBox_information_selection.Visibility = Visibility.Hidden;
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void _button_save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validate reports a problem by throwing, and its message is used as a resource
                // key for the localized text shown below.
                _method.Validate();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this.FindResource(ex.Message).ToString(), this.FindResource("messageBoxCaption_error").ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            
            try
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = this.FindResource("methodFilter").ToString();
                dialog.InitialDirectory = Ledetect96.GetMethodsDefaultDirectoryPath("");

                if (dialog.ShowDialog() == true)
                {
                     _method.SaveToFile(dialog.FileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
       }

        private void _button_keyBoard(object sender, RoutedEventArgs e)
        {
            // Starts the Windows on-screen keyboard.
            Process.Start("osk");
        }

        private void _comboBox_measFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected item is converted to an int filter value and stored directly in the
            // method.
            _method.MeasurementSettingsRef.MeasFilter = Convert.ToInt32(_comboBox_measFilter.SelectedItem);
        }

        private void _comboBox_refFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _method.MeasurementSettingsRef.RefFilter = Convert.ToInt32(_comboBox_refFilter.SelectedItem);
        }
        
        private void _comboBox_shakeMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The item position is cast directly to the enum, mirroring how SetupContent sets the
            // selection from ShakeModeHandle.
            _method.MeasurementSettingsRef.ShakeModeHandle = (Settings.ShakeMode)_comboBox_shakeMode.SelectedIndex;
        }

        private void _comboBox_shakeLength_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // No selection means no usable value, so the stored time is left untouched.
            if (_comboBox_shakeLength.SelectedIndex == -1)
                return;

            _method.MeasurementSettingsRef.ShakeTime_secs = Convert.ToInt32(_comboBox_shakeLength.SelectedItem);
        }

        private void _methodWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The advanced window is owned by this one, so it is closed together with it.
            if (_methodAdvancedSettingsWindow != null)
                _methodAdvancedSettingsWindow.Close();
        }
        
        private void _capture96Table_main_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any click on the table hides the selection hint.
            _textBox_information_selection.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Keeps at most one advanced settings window: it is created and shown modelessly on the
        /// first click, and later clicks only focus it.
        /// </summary>
        private void _button_advancedMethodSettings_Click(object sender, RoutedEventArgs e)
        {
            if (_methodAdvancedSettingsWindow == null)
            {
                _methodAdvancedSettingsWindow = new MethodAdvancedSettingsWindow(_method);
                _methodAdvancedSettingsWindow.Owner = this;
                _methodAdvancedSettingsWindow.CutOffCountChanged += new MethodAdvancedSettingsWindow.dCutOffCountChanged(_methodAdvancedSettingsWindow_CutOffCountChanged);
                // The Closed handler clears the field, so the next click creates a new window.
                _methodAdvancedSettingsWindow.Closed += _methodAdvancedSettingsWindow_Closed;
                _methodAdvancedSettingsWindow.Show();
            }
            else
                _methodAdvancedSettingsWindow.Focus();
        }

        /// <summary>
        /// Toggles from the stored IsSP value rather than the check box state, then sets the box to
        /// match, so the box always shows the method's value.
        /// </summary>
        private void _checkSP_Click(object sender, RoutedEventArgs e)
        {
            if (_method.MeasurementSettingsRef.IsSP)
            {
                _method.MeasurementSettingsRef.IsSP = false;
                _checkBoxSP.IsChecked = false;
            }
            else
            {
                _method.MeasurementSettingsRef.IsSP = true;
                _checkBoxSP.IsChecked = true;
            }
        }

        /// <summary>
        /// Toggles IsTiter the same way as _checkSP_Click does for IsSP.
        /// </summary>
        private void _checkTiter_Click(object sender, RoutedEventArgs e)
        {
            if (_method.MeasurementSettingsRef.IsTiter)
            {
                _method.MeasurementSettingsRef.IsTiter = false;
                _checkBoxTiter.IsChecked = false;
            }
            else
            {
                _method.MeasurementSettingsRef.IsTiter = true;
                _checkBoxTiter.IsChecked = true;
            }
        }

        private void _methodAdvancedSettingsWindow_CutOffCountChanged(object sender, EventArgs e)
        {
            // Same cut-off count formula as in SetupContent.
            _label_cutOffCount.Content = _method.CutOffList.Count > 2 ? (_method.CutOffList.Count - 1) / 2.0 : _method.CutOffList.Count / 2.0;
        }

        private void _methodAdvancedSettingsWindow_Closed(object sender, EventArgs e)
        {
            _methodAdvancedSettingsWindow = null;
            this.Focus();
        }

        private void _button_back_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Per-cell marking state used by the ProcessIndexing methods. As a struct held in a 2D
        /// array, its fields can be assigned in place through markMatrix[x, y].
        /// </summary>
        private struct MarkMatrixField
        {
            public bool IsSelected;
            /// <summary>
            /// Set on the partner of a pair that has already been assigned, so that the partner is
            /// not used as the start of another pair.
            /// </summary>
            public bool IsReadOnly;

            public MarkMatrixField(bool isSelected, bool isReadOnly)
            {
                IsSelected = isSelected;
                IsReadOnly = isReadOnly;
            }
        }
    }
}
