/*
 * Shows one 96-well plate measurement, held as a 12 by 8 field matrix, in a window. The window
 * holds the well table with a magnifier readout, header details, validation averages and criteria,
 * a calibration plot of standards and sample wells, and averaged sample concentrations, with save,
 * CSV export, clipboard copy and print buttons. The constructor stores the measurement and file
 * name, and the Loaded handler fills the table and calls UpdateMeasurementInformation, which runs
 * again after a language change and after each save attempt. For logit curves the S wells'
 * AdditionalInformation is shared state that switches form: ProcessQnSamples treats it as a log
 * concentration and replaces it with e^x, and logConcForLoadedMeth takes the log again. So each
 * rerun of the update must be preceded by logConcForLoadedMeth, as the language handler and the
 * save button do.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

using Capture96Classes;
using Microsoft.Win32;

namespace Capture96
{
    /// <summary>
    /// Interaction logic for MeasurementWindow.xaml
    /// </summary>
    public partial class MeasurementWindow : Window
    {
        /// <summary>
        /// The measurement shown. Its MethodRef supplies the settings, curve equation, standards
        /// and validation expressions. Its field matrix is read as [0..11][0..7] everywhere in this
        /// class.
        /// </summary>
        Measurement _measurement;

        /// <summary>
        /// Stores the value in SerialNumber; the reader serial box is filled from the measurement's
        /// own Readerserial.
        /// </summary>
        public void setSerial(string entry)
        {
            SerialNumber = entry;
        }
        private string SerialNumber;

        Label[,] _labelGrid = new Label[12, 8];
        /// <summary>
        /// Empty while the measurement has no file, and the title label then shows the
        /// "newMeasurement" resource text. It is set only after a successful save and is passed to
        /// the printer as the job description.
        /// </summary>
        string _fileName = "";

        /// <summary>
        /// Only stores the inputs and subscribes; the table, texts and plot are filled later by the
        /// Loaded handler. The Closed lambda removes the subscription, so the application object
        /// stops holding and calling a closed window.
        /// </summary>
        public MeasurementWindow(Measurement measurement, string fileName)
        {
            _measurement = measurement;
            _fileName = fileName;

            InitializeComponent();

            App.Instance.LanguageChangedEvent += Instance_LanguageChangedEvent;
            Closed += (sender, e) => App.Instance.LanguageChangedEvent -= Instance_LanguageChangedEvent;
        }

        /// <summary>
        /// The logs must be taken before the update, because the update passes through
        /// ProcessQnSamples, which raises e to the S wells' values again. Without that step a logit
        /// concentration would be exponentiated twice.
        /// </summary>
        void Instance_LanguageChangedEvent(object sender, EventArgs e)
        {
            // Log the concentrations when switching languages
            logConcForLoadedMeth();

            UpdateMeasurementInformation();
        }

        private void _measurementWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The table is filled from the field matrix before the texts and plot, and the
            // magnifier handler is attached only after the table has been initialized.
            _capture96Table_main.InitializeTable(_measurement.MeasurementFieldMatrix);
            UpdateMeasurementInformation();

            // Add Event Handler
            _capture96Table_main.FieldMagnifierChanged += new Capture96Table.dFieldMagnifierChanged(_capture96Table_main_FieldMagnifierChanged);

        }

        /// <summary>
        /// Fills the four readout boxes from the well under the magnifier. It shows "-" for a value
        /// of -1 or below, an undefiend type, an index of 0 or below, or null information.
        /// </summary>
        void _capture96Table_main_FieldMagnifierChanged(object sender, FieldMagnifierEventArgs e)
        {
            // Change textbox values
            string noValue = "-";

            if (e.Value <= -1) _textBox_measurementValue.Text = noValue;
            else _textBox_measurementValue.Text = e.Value.ToString();

            if (e.FieldTypeHandle == FieldType.undefiend) _textBox_fieldType.Text = noValue;
            else _textBox_fieldType.Text = e.FieldTypeHandle.ToString();

            if (e.Index <= 0) _textBox_index.Text = noValue;
            else _textBox_index.Text = e.Index.ToString();

            // get the current language information
            string info;
            if (e.Information == null) info = null;
            else info = e.Information.ToString();

            // round information
            if (info == null) _textBox_information.Text = noValue;
            else
            {
                // check if string is a valid double
                string s = info;
                // The text counts as numeric only if every character is a digit, '.' or ','. A
                // sign or exponent makes it text, so "-1.5" is shown unrounded. "1.2.3" passes
                // this check but fails to convert, and the catch then shows it as it is.
                bool valid = true;
                foreach (char c in s)
                    if (!Char.IsDigit(c))
                        if ((c != '.') && (c != ','))
                            valid = false;

                // convert to double if valid
                try
                {
                    if (valid)
                    {
                        // Parsing uses the current culture, which decides whether '.' or ',' is
                        // the decimal separator. In a culture using '.', "12.345678" becomes
                        // 12.3457 with roundingDecimals at 4.
                        double d = Convert.ToDouble(info);
                        d = Math.Round(d, roundingDecimals);

                        info = d.ToString();
                    }
                    _textBox_information.Text = info;
                }
                catch
                { _textBox_information.Text = info; } // not a number after all: shown as it is
            }
        }

        /// <summary>
        /// Refreshes everything derived from the measurement. The table is reloaded last, after
        /// UpdateExtendedInformation may have rewritten the S wells' AdditionalInformation, so any
        /// well values it reads already carry those changes.
        /// </summary>
        private void UpdateMeasurementInformation()
        {
            UpdateTextInformation();
            UpdateExtendedInformation();

            _capture96Table_main.ReloadFields();
        }

        private void UpdateTextInformation()
        {
            // Only the last '\\'-separated part of the path is shown, so "data\run1" gives "run1".
            string fileName = _fileName == "" ? this.FindResource("newMeasurement").ToString() : _fileName.Split('\\').Last();
            _label_fileName.Content = fileName ?? "";

            // Date and time use the short formats of the current culture.
            _textBox_date.Text = _measurement.TimeStamp_local.ToShortDateString();
            _textBox_time.Text = _measurement.TimeStamp_local.ToShortTimeString();
            _textBox_user.Text = _measurement.User;
            _textBox_ReaderSerialNumber.Text = _measurement.Readerserial;
            _textBox_measFilter.Text = _measurement.MethodRef.MeasurementSettingsRef.MeasFilter.ToString();
            _textBox_refFilter.Text = _measurement.MethodRef.MeasurementSettingsRef.RefFilter.ToString();
            _textBox_shakeTime_s.Text = _measurement.MethodRef.MeasurementSettingsRef.ShakeTime_secs.ToString();
            // The shake mode's name is itself the resource key. As with every FindResource call
            // here, a missing key throws instead of returning null.
            _textBox_shakeMode.Text = (string)this.FindResource(_measurement.MethodRef.MeasurementSettingsRef.ShakeModeHandle.ToString());

            _tabItem_default.Header = _measurement.MethodRef.MeasurementSettingsRef.MeasurementID;
        }

        /// <summary>
        /// Enables the validation tab only when the method has validation expressions. Builds the
        /// calibration plot only when there are at least two standards.
        /// </summary>
        private void UpdateExtendedInformation()
        {
            if (_measurement.MethodRef.ValidationList.Count > 0)
            {
                // The validation expressions are compiled against this context, so the standard
                // samples are added first if it has no variables yet. On later updates the count
                // is non-zero and this step is skipped.
                if (_measurement.MethodRef.CalculationContext.Variables.Count == 0)
                {
                    _measurement.MethodRef.AddStandardSamplesToCalculationContext();
                }
                ProcessValidation();
                _tabItem_validation.IsEnabled = true;
            }
            else
            {
                _tabItem_validation.IsEnabled = false;
            }

            // With fewer than two standards ProcessQnSamples does not run, so the S wells keep
            // their AdditionalInformation unchanged and the sample lists keep their earlier items.
            if (_measurement.MethodRef.ConcentrationList.Count < 2)
            {
                // there is only one or zero concentrations - no function, no table for quantitative analysis
                _tabItem_default.IsSelected = true;
                _tabItem_quantitative.IsEnabled = false;
                _tabItem_resultTable.IsEnabled = false;
            }
            else
            {
                PlotModel plotModel;
                ScatterSeries scatterSeriesConcentrations;
                ScatterSeries scatterSeriesQnSamples;
                // SetupPlotModel already puts both scatter series into the model, so the points
                // added next appear in it. The axes are added after that, and the finished model
                // is assigned last, replacing any earlier one.
                SetupPlotModel(out plotModel, out scatterSeriesConcentrations, out scatterSeriesQnSamples);
                ProcessConcentrations(scatterSeriesConcentrations);
                ProcessQnSamples(scatterSeriesQnSamples);

                // A logit curve (LogitLog) selects the LL variants: log concentration on x and the
                // logit of the reading on y, with fixed axes from 0 to 12 and from -8 to 8.
                if (_measurement.MethodRef.CurveEquationRef.isLogit)
                {
                    SetupPlotModelStyleLL(plotModel);
                }
                else
                {
                    SetupPlotModelStyle(plotModel);
                }

                _oxyPlot_concentrations.Model = plotModel;
            }

        }

        // Log the concentrations when "NewMeasurement" is loaded twice
        private void logConcForLoadedMeth()
        {
            if (_measurement.MethodRef.CurveEquationRef.isLogit)
            {
                for (int c = 0; c < 12; c++)
                {
                    for (int r = 0; r < 8; r++)
                    {
                        MeasurementField measureField = _measurement.MeasurementFieldMatrix[c][r];
                        // Check FieldType
                        if (measureField.FieldTypeHandle == FieldType.S)
                        {
                            // Information ist string, also vorher convertieren
                            double info = Convert.ToDouble(measureField.AdditionalInformation);
                            info = Math.Log(info);
                            measureField.AdditionalInformation = Math.Round(info, 2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the averages list on every call. For each of seven well types in turn (HPOS,
        /// POS, LPOS, CUT, LNEG, NEG, HNEG) it averages Value_combined over the whole plate and
        /// adds a line rounded to 3 decimals, but only if that type has at least one well. For
        /// example, two POS wells reading 1.2 and 1.4 give "Average on Positive: 1.3 OD".
        /// </summary>
        private void ProcessValidation()
        {
            _listBox_Validation.Items.Clear();

            // calculate averages
            double avHighP = 0.0;
            int cntHighP = 0;
            for (int c = 0; c < 12; c++)
            {
                for (int r = 0; r < 8; r++)
                {
                    MeasurementField mf = _measurement.MeasurementFieldMatrix[c][r];
                    if (mf.FieldTypeHandle == FieldType.HPOS)
                    {
                        avHighP += mf.Value_combined;
                        cntHighP++;
                    }
                }
            }
            if (cntHighP > 0)
            {
                _listBox_Validation.Items.Add("Average on high Positive: \t" + Math.Round(avHighP / cntHighP, 3) + " OD");
            }




            double avP = 0.0;
            int cntP = 0;
            for (int c = 0; c < 12; c++)
            {
                for (int r = 0; r < 8; r++)
                {
                    MeasurementField mf = _measurement.MeasurementFieldMatrix[c][r];
                    if (mf.FieldTypeHandle == FieldType.POS)
                    {
                        avP += mf.Value_combined;
                        cntP++;
                    }
                }
            }
            if (cntP > 0)
            {
                _listBox_Validation.Items.Add("Average on Positive: \t" + Math.Round(avP / cntP, 3) + " OD");
            }

            double avLP = 0.0;
            int cntLP = 0;
            for (int c = 0; c < 12; c++)
            {
                for (int r = 0; r < 8; r++)
                {
                    MeasurementField mf = _measurement.MeasurementFieldMatrix[c][r];
                    if (mf.FieldTypeHandle == FieldType.LPOS)
                    {
                        avLP += mf.Value_combined;
                        cntLP++;
                    }
                }
            }
            if (cntLP > 0)
            {
                _listBox_Validation.Items.Add("Average on low Positive: \t" + Math.Round(avLP / cntLP, 3) + " OD");
            }

            double avCut = 0.0;
            int cntCut = 0;
            for (int c = 0; c < 12; c++)
            {
                for (int r = 0; r < 8; r++)
                {
                    MeasurementField mf = _measurement.MeasurementFieldMatrix[c][r];
                    if (mf.FieldTypeHandle == FieldType.CUT)
                    {
                        avCut += mf.Value_combined;
                        cntCut++;
                    }
                }
            }
            if (cntCut > 0)
            {
                _listBox_Validation.Items.Add("Average on cut-off: \t" + Math.Round(avCut / cntCut, 3) + " OD");
            }

            double avLN = 0.0;
            int cntLN = 0;
            for (int c = 0; c < 12; c++)
            {
                for (int r = 0; r < 8; r++)
                {
                    MeasurementField mf = _measurement.MeasurementFieldMatrix[c][r];
                    if (mf.FieldTypeHandle == FieldType.LNEG)
                    {
                        avLN += mf.Value_combined;
                        cntLN++;
                    }
                }
            }
            if (cntLN > 0)
            {
                _listBox_Validation.Items.Add("Average on low Negative: \t" + Math.Round(avLN / cntLN, 3) + " OD");
            }

            double avN = 0.0;
            int cntN = 0;
            for (int c = 0; c < 12; c++)
            {
                for (int r = 0; r < 8; r++)
                {
                    MeasurementField mf = _measurement.MeasurementFieldMatrix[c][r];
                    if (mf.FieldTypeHandle == FieldType.NEG)
                    {
                        avN += mf.Value_combined;
                        cntN++;
                    }
                }
            }
            if (cntN > 0)
            {
                _listBox_Validation.Items.Add("Average on Negative: \t" + Math.Round(avN / cntN, 3) + " OD");
            }

            double avHighN = 0.0;
            int cntHighN = 0;
            for (int c = 0; c < 12; c++)
            {
                for (int r = 0; r < 8; r++)
                {
                    MeasurementField mf = _measurement.MeasurementFieldMatrix[c][r];
                    if (mf.FieldTypeHandle == FieldType.HNEG)
                    {
                        avHighN += mf.Value_combined;
                        cntHighN++;
                    }
                }
            }
            if (cntHighN > 0)
            {
                _listBox_Validation.Items.Add("Average on high Negative: \t" + Math.Round(avHighN / cntHighN, 3) + " OD");
            }


            if (_measurement.MethodRef.ValidationList.Count > 0)
            {
                // Criteria are filled only while their list is empty, and this method never clears
                // it. After the first call, the criteria lines, the tab colour and the
                // PASSED/FAILED header therefore stay as first computed, even when the update runs
                // again.
                if (_listBox_Criterias.HasItems == false)
                {
                    bool allTrue = true;
                    foreach (string expr in _measurement.MethodRef.ValidationList)
                    {
                        // Each expression is compiled as a bool against the method's calculation
                        // context. Evaluate is called once for the displayed result and again for
                        // the pass check.
                        Flee.PublicTypes.IGenericExpression<bool> e = _measurement.MethodRef.CalculationContext.CompileGeneric<bool>(expr);
                        // Expressions longer than 16 characters get one tab before the arrow and
                        // shorter ones get two, so the results roughly line up.
                        if (e.ToString().Length > 16)
                        {
                            _listBox_Criterias.Items.Add(e + " \t --> \t" + e.Evaluate());
                        }
                        else
                        {
                            _listBox_Criterias.Items.Add(e + " \t\t --> \t" + e.Evaluate());
                        }

                        if (!e.Evaluate())
                        {
                            allTrue = false;
                        }
                    }

                    // PASSED needs every expression to be true. At least one expression exists,
                    // since the surrounding check requires a non-empty list.
                    if (allTrue)
                    {
                        _tabItem_validation.Background = Brushes.Green;
                        _tabItem_validation.Header = "Validation PASSED";
                    }
                    else
                    {
                        _tabItem_validation.Background = Brushes.Red;
                        _tabItem_validation.Header = "Validation FAILED";
                    }
                }
            }
        }

        /// <summary>
        /// Adds one point per standard. For a logit curve, x is ln(concentration) and y is the
        /// logit of the reading divided by 4. A reading of 2 gives ln(0.5/0.5) = 0, and a reading
        /// of 3 gives ln 3 ≈ 1.10. Readings of 0 or 4 give an infinite y, and readings outside that
        /// range give NaN. For other curves the raw (concentration, reading) pair is plotted.
        /// </summary>
        private void ProcessConcentrations(ScatterSeries scatterSeriesConcentrations)
        {
            // Add the concentration/absorption-pairs
            foreach (Concentration concentration in _measurement.MethodRef.ConcentrationList)
            {
                if (_measurement.MethodRef.CurveEquationRef.isLogit)
                {
                    scatterSeriesConcentrations.Points.Add(new ScatterPoint(Math.Log(concentration.Value_concentration), Math.Log(concentration.Value_measurement / 4.0 / (1 - (concentration.Value_measurement / 4.0)))));
                }
                else
                {
                    scatterSeriesConcentrations.Points.Add(new ScatterPoint(concentration.Value_concentration, concentration.Value_measurement));
                }
            }
        }

        /// <summary>
        /// Works in two passes over the S wells. The first pass plots each well and rewrites its
        /// AdditionalInformation: a logit curve's log concentration becomes e^x, and other curves'
        /// values are just rounded to 2 places. Values with nothing to plot are stored as "0". The
        /// second pass averages the rewritten values per sample index and lists them.
        /// </summary>
        private void ProcessQnSamples(ScatterSeries scatterSeriesQnSamples)
        {
            //Clear lists
            _listBox_qnSamples1.Items.Clear();
            _listBox_qnSamples2.Items.Clear();
            _listBox_qnSamples3.Items.Clear();
            _listBox_qnSamples4.Items.Clear();

            // Get QN Samples only
            for (int c = 0; c < 12; c++)
            {
                for (int r = 0; r < 8; r++)
                {
                    MeasurementField mf = _measurement.MeasurementFieldMatrix[c][r];

                    if (mf.FieldTypeHandle == FieldType.S)
                    {
                        // For a logit curve AdditionalInformation holds the log concentration. The
                        // plotted point uses that log value, and the field then gets e^x back,
                        // rounded to 2 places.
                        if (_measurement.MethodRef.CurveEquationRef.isLogit)
                        {
                            // The plotted x is the log concentration rounded to 2 places, and y is
                            // the logit of the reading, as for the standards.
                            double conc = Math.Round(Convert.ToDouble(mf.AdditionalInformation), 2);
                            double value = Math.Log(mf.Value_combined / 4.0 / (1 - (mf.Value_combined / 4.0)));

                            // The test is on the concentration e^x, as for the other types, so
                            // only a well with no finite log value is stored as "0" and not plotted.
                            if (Math.Pow(Math.E, conc) > 0)
                            {
                                scatterSeriesQnSamples.Points.Add(new ScatterPoint((conc), (value)));
                                conc = Math.Pow(Math.E, conc);
                                mf.AdditionalInformation = Math.Round(conc, 2);


                            }
                            else
                            {
                                mf.AdditionalInformation = "0";
                            }
                        }
                        else
                        {
                            double conc = Convert.ToDouble(mf.AdditionalInformation);
                            double val = mf.Value_combined;

                            // Zero, negative and NaN concentrations all fail this test, so they
                            // become "0" and are left off the plot.
                            if (conc > 0)
                            {
                                scatterSeriesQnSamples.Points.Add(new ScatterPoint((conc), (val)));
                                mf.AdditionalInformation = Math.Round(conc, 2);
                            }
                            else
                            {
                                mf.AdditionalInformation = "0";
                            }
                        }
                    }
                }
            }

            // QN-Samples averaged
            int[] wellCounts = new int[97];
            double[] valueSums = new double[97];
            double[] concentrations = new double[97];

            // Get QN Samples only
            for (int c = 0; c < 12; c++)
            {
                for (int r = 0; r < 8; r++)
                {
                    MeasurementField mf = _measurement.MeasurementFieldMatrix[c][r];

                    if (mf.FieldTypeHandle == FieldType.S)
                    {
                        wellCounts[mf.IndexHandle]++;
                        valueSums[mf.IndexHandle] += mf.Value_combined;
                        // This reads the values rewritten in the first pass, so the average is
                        // over rounded concentrations, not logs. A well stored as "0" still
                        // counts: wells at 2.0 and "0" with the same index average to 1.0.
                        concentrations[mf.IndexHandle] += Convert.ToDouble(mf.AdditionalInformation);

                    }
                }
            }

            //Get the average value of each field
            for (int i = 0, j = 1; j < 97; j++)
            {
                if (wellCounts[j] > 0)
                {
                    concentrations[j] = concentrations[j] / wellCounts[j];
                    if (i < 18)
                    {
                        _listBox_qnSamples1.Items.Add("QN" + j + ":\t " + Math.Round(concentrations[j],2) + "");
                    }
                    if (i >= 18 && i < 36)
                    {
                        _listBox_qnSamples2.Items.Add("QN" + j + ":\t " + Math.Round(concentrations[j],2) + "");
                    }
                    if (i >= 36 && i < 54)
                    {
                        _listBox_qnSamples3.Items.Add("QN" + j + ":\t " + Math.Round(concentrations[j],2) + "");
                    }
                    if (i >= 54)
                    {
                        _listBox_qnSamples4.Items.Add("QN" + j + ":\t " + Math.Round(concentrations[j],2) + "");
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Decimal places used when rounding numeric magnifier information; being static, it is
        /// shared by every window of this class.
        /// </summary>
        private static int roundingDecimals = 4;

        /// <summary>
        /// Creates the plot model with its title, two empty scatter series (standards in dark blue,
        /// samples in dark red) and the three curve series from the logit or linear builder. The
        /// title resource is keyed by the curve equation's runtime type name, so each curve type
        /// needs a resource of that name.
        /// </summary>
        private void SetupPlotModel(out PlotModel plotModel, out ScatterSeries scatterSeries_S, out ScatterSeries scatterSeries_QN)
        {
            CurveEquation curveEq = _measurement.MethodRef.CurveEquationRef;

            // setup the plotmodel
            plotModel = new PlotModel { Title = this.FindResource(_measurement.MethodRef.CurveEquationRef.GetType().Name).ToString() };

            // add the two scatterseries
            scatterSeries_S = new ScatterSeries { Title = this.FindResource("sDataPoints").ToString() };
            scatterSeries_S.MarkerFill = OxyColors.DarkBlue;
            scatterSeries_QN = new ScatterSeries { Title = this.FindResource("qnDataPoints").ToString() };
            scatterSeries_QN.MarkerFill = OxyColors.DarkRed;


            LineSeries lineSeriesFunction;
            LineSeries lineSeriesFunctionBelow;
            LineSeries lineSeriesFunctionAbove;
            if (_measurement.MethodRef.CurveEquationRef.isLogit)
            {
                GetFunctionSeriesLL(curveEq, out lineSeriesFunction, out lineSeriesFunctionBelow, out lineSeriesFunctionAbove);
            }
            else
            {
                GetFunctionSeries(curveEq, out lineSeriesFunction, out lineSeriesFunctionBelow, out lineSeriesFunctionAbove);
            }
            // add series to the plotmodel
            plotModel.Series.Add(lineSeriesFunctionBelow);
            plotModel.Series.Add(lineSeriesFunctionAbove);
            plotModel.Series.Add(lineSeriesFunction);
            plotModel.Series.Add(scatterSeries_S);
            plotModel.Series.Add(scatterSeries_QN);
        }

        /// <summary>
        /// Samples the curve along the reading axis. EquationFunction receives a reading y, and its
        /// result is plotted as x, so the curve is traced as a concentration for each reading. The
        /// solid part runs from the lowest to the highest standard reading. The dashed parts
        /// continue it from 0 up to the lowest reading and from the highest up to 4, the top of the
        /// reading axis. For example, standards reading 0.5 to 2.5 give about 500 solid points, 125
        /// below and 375 above at step 0.004.
        /// </summary>
        private void GetFunctionSeries(CurveEquation curveEquation, out LineSeries lineSeriesFunction, out LineSeries lineSeriesFunctionBelow, out LineSeries lineSeriesFunctionAbove)
        {
            // get start and end value for the function
            double startValue = GetFunctionStartValue(_measurement);
            double endValue = GetFunctionEndValue(_measurement);
            double t_step_size = 0.004; // currently fixed, could be passed trough another method
            OxyColor color = OxyColors.Gray;

            lineSeriesFunction = new LineSeries { Title = curveEquation.EquationString };
            lineSeriesFunction.Color = color;
            double yValue;
            for (yValue = startValue; yValue < endValue; yValue += t_step_size)
            {
                double xValue = curveEquation.EquationFunction(yValue);
                lineSeriesFunction.Points.Add(new DataPoint(xValue, yValue));
            }

            lineSeriesFunctionBelow = new LineSeries();
            lineSeriesFunctionBelow.Color = color;
            lineSeriesFunctionBelow.LineStyle = LineStyle.Dash;
            for (yValue = 0.0; yValue < startValue; yValue += t_step_size)
            {
                double xValue = curveEquation.EquationFunction(yValue);
                lineSeriesFunctionBelow.Points.Add(new DataPoint(xValue, yValue));
            }

            lineSeriesFunctionAbove = new LineSeries();
            lineSeriesFunctionAbove.Color = color;
            lineSeriesFunctionAbove.LineStyle = LineStyle.Dash;
            for (yValue = endValue; yValue < 4; yValue += t_step_size)
            {
                double xValue = curveEquation.EquationFunction(yValue);
                lineSeriesFunctionAbove.Points.Add(new DataPoint(xValue, yValue));
            }
        }

        /// <summary>
        /// Builds the same three pieces in logit space. The extremes of the standard readings are
        /// converted to logits, EquationFunction receives logit values, and its result is plotted
        /// on the log-concentration x axis. The dashed parts reach -4 and 4, logits that match
        /// readings of about 0.072 and 3.928. For example, lowest and highest readings of 0.4 and
        /// 3.6 give bounds of about -2.197 and 2.197. The bounds are finite only for readings
        /// strictly between 0 and 4.
        /// </summary>
        private void GetFunctionSeriesLL(CurveEquation curveEquation, out LineSeries lineSeriesFunction, out LineSeries lineSeriesFunctionBelow, out LineSeries lineSeriesFunctionAbove)
        {
            // get start and end value for the function
            double startValue = GetFunctionStartValue(_measurement);
            double endValue = GetFunctionEndValue(_measurement);
            // the same logit of the reading as the points
            startValue = Math.Log(startValue / 4.0 / (1 - startValue / 4.0));
            endValue = Math.Log(endValue / 4.0 / (1 - endValue / 4.0));
            double t_step_size = 0.004; // currently fixed, could be passed trough another method
            OxyColor color = OxyColors.Gray;
            lineSeriesFunction = new LineSeries { Title = curveEquation.EquationString };
            lineSeriesFunction.Color = color;
            double yValue;
            for (yValue = startValue; yValue < endValue; yValue += t_step_size)
            {
                double xValue = curveEquation.EquationFunction(yValue);
                lineSeriesFunction.Points.Add(new DataPoint(xValue, yValue));
            }

            lineSeriesFunctionBelow = new LineSeries();
            lineSeriesFunctionBelow.Color = color;
            lineSeriesFunctionBelow.LineStyle = LineStyle.Dash;
            for (yValue = -4.0; yValue < startValue; yValue += t_step_size)
            {
                double xValue = curveEquation.EquationFunction(yValue);
                lineSeriesFunctionBelow.Points.Add(new DataPoint(xValue, yValue));
            }

            lineSeriesFunctionAbove = new LineSeries();
            lineSeriesFunctionAbove.Color = color;
            lineSeriesFunctionAbove.LineStyle = LineStyle.Dash;
            for (yValue = endValue; yValue < 4; yValue += t_step_size)
            {
                double xValue = curveEquation.EquationFunction(yValue);
                lineSeriesFunctionAbove.Points.Add(new DataPoint(xValue, yValue));
            }
        }

        /// <summary>
        /// Linear layout: the concentration axis scales itself, and the reading axis is fixed from
        /// 0 to 4. Axes[0] and Axes[1] are the bottom and left axes only because of the order in
        /// which they are added.
        /// </summary>
        private void SetupPlotModelStyle(PlotModel plotModel)
        {
            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Title = this.FindResource("concentrationValue").ToString() });
            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = 0, Maximum = 4, Title = this.FindResource("measurementValue").ToString() });
            plotModel.Axes[0].MajorGridlineStyle = LineStyle.Solid;
            plotModel.Axes[1].MajorGridlineStyle = LineStyle.Solid;
            plotModel.Axes[0].MinorGridlineStyle = LineStyle.Solid;
            plotModel.Axes[1].MinorGridlineStyle = LineStyle.Solid;
        }

        /// <summary>
        /// Uses the same gridline setup as SetupPlotModelStyle, applied to the logit axes, with
        /// titles from the LL resources.
        /// </summary>
        private void SetupPlotModelStyleLL(PlotModel plotModel)
        {
            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Bottom, Minimum = 0, Maximum = 12, Title = this.FindResource("concentrationValueLL").ToString() });
            plotModel.Axes.Add(new LinearAxis { Position = AxisPosition.Left, Minimum = -8, Maximum = 8, Title = this.FindResource("measurementValueLL").ToString() });
            plotModel.Axes[0].MajorGridlineStyle = LineStyle.Solid;
            plotModel.Axes[1].MajorGridlineStyle = LineStyle.Solid;
            plotModel.Axes[0].MinorGridlineStyle = LineStyle.Solid;
            plotModel.Axes[1].MinorGridlineStyle = LineStyle.Solid;
        }

        /// <summary>
        /// Returns the lowest standard reading, where the solid curve starts. GetFunctionEndValue
        /// collects the same readings and takes the highest. Both are reached only when there are
        /// at least two standards.
        /// </summary>
        private double GetFunctionStartValue(Measurement measurement)
        {
            double[] absValues = new double[measurement.MethodRef.ConcentrationList.Count];
            for (int i = 0; i < measurement.MethodRef.ConcentrationList.Count; i++)
                absValues[i] = measurement.MethodRef.ConcentrationList[i].Value_measurement;

            return StaticMathFunctions.Min(absValues);
        }

        private double GetFunctionEndValue(Measurement measurement)
        {
            double[] absValues = new double[measurement.MethodRef.ConcentrationList.Count];
            for (int i = 0; i < measurement.MethodRef.ConcentrationList.Count; i++)
                absValues[i] = measurement.MethodRef.ConcentrationList[i].Value_measurement;

            return StaticMathFunctions.Max(absValues);
        }

        private delegate string dGetFileName(string fileName);

        /// <summary>
        /// Opens a save dialog pre-filled with the measurement ID and starting in the default
        /// measurements directory.
        /// </summary>
        private void _button_saveToFile_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = _measurement.MethodRef.MeasurementSettingsRef.MeasurementID;
            sfd.Filter = this.FindResource("measurementFilter").ToString();
            sfd.InitialDirectory = Ledetect96.GetMeasurementsDefaultDirectoryPath("");

            if (((bool)sfd.ShowDialog()))
            {
                try
                {
                    // Puts logit curve S wells back into logged form right before saving; the update
                    // below turns them into concentrations again, as a language switch does.
                    logConcForLoadedMeth();
                    _measurement.SaveToCryptoFile(sfd.FileName);
                    _fileName = sfd.FileName;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
                finally
                {
                    // finally also runs after the catch returns, so a failed save still refreshes
                    // the window and turns the logged S wells back into concentrations. _fileName
                    // changes only when the save succeeds.
                    UpdateMeasurementInformation();
                }
            }
        }

        private void _button_copyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Puts the measurement's text form on the clipboard.
            Clipboard.SetDataObject(_measurement.GetMeasurementString());
        }

        /// <summary>
        /// Prints the data area on one landscape page by moving it into a padded Border for the
        /// print call. It then puts the data area back and shows the tabs again.
        /// </summary>
        private void _button_print_Click(object sender, RoutedEventArgs e)
        {
            // try print
            System.Windows.Controls.PrintDialog pd = new System.Windows.Controls.PrintDialog();

            if ((bool)pd.ShowDialog())
            {
                // Create a border
                Border bd = new Border();
                // Width takes the printable height and height takes the printable width, because
                // the ticket below turns the page to landscape.
                bd.Width = pd.PrintableAreaHeight;
                bd.Height = pd.PrintableAreaWidth;
                bd.Margin = new Thickness(5);
                bd.Padding = new Thickness(50, 50, 50, 50);
                bd.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                bd.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                // hide all elements that would show noise
                _tabItem_default.Visibility = Visibility.Hidden;
                _tabItem_quantitative.Visibility = Visibility.Hidden;
                _tabItem_resultTable.Visibility = Visibility.Hidden;
                _tabItem_validation.Visibility = Visibility.Hidden;

                // Move the label_dataArea to the border
                int dataAreaIndex = _grid_main.Children.IndexOf(_grid_dataArea);
                // A WPF element can have only one parent, so the data area must leave _grid_main
                // before it becomes the border's child.
                _grid_main.Children.RemoveAt(dataAreaIndex);
                bd.Child = _grid_dataArea;

                // print the border
                pd.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
                // The second argument is the print job description.
                pd.PrintVisual(bd, _fileName);

                // Move back the grid
                bd.Child = null;
                // The border's Child is cleared first for the same reason. Add then appends the
                // grid as the last child instead of at dataAreaIndex.
                _grid_main.Children.Add(_grid_dataArea);

                // show all elements again
                _tabItem_default.Visibility = Visibility.Visible;
                _tabItem_quantitative.Visibility = Visibility.Visible;
                _tabItem_resultTable.Visibility = Visibility.Visible;
                _tabItem_validation.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Writes a CSV export to a file chosen in the Exports folder below the default
        /// measurements directory. It runs no logConcForLoadedMeth and no refresh, so the S wells
        /// are exported in whatever form they currently hold, and _fileName stays as it was.
        /// </summary>
        private void _button_export_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = _measurement.MethodRef.MeasurementSettingsRef.MeasurementID;
            sfd.Filter = this.FindResource("measurementCSVFilter").ToString();
            sfd.InitialDirectory = Ledetect96.GetMeasurementsDefaultDirectoryPath("\\Exports");

            if (((bool)sfd.ShowDialog()))
            {
                try
                {
                    _measurement.ExportToCSV(sfd.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    return;
                }
            }
        }

        private void _button_back_Click(object sender, RoutedEventArgs e)
        {
            // Closing raises Closed, which removes the language subscription.
            Close();
        }

        /// <summary>
        /// Shows the quantitative info box when the quantitative tab is pressed. Only the default
        /// tab hides it again; the other tabs leave it as it is.
        /// </summary>
        private void _tabItem_quantitative_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _textBox_quantitativeInfo.Visibility = Visibility.Visible;
        }

        private void _tabItem_default_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _textBox_quantitativeInfo.Visibility = Visibility.Hidden;
        }



        /// <summary>
        /// Does nothing; the table is set up from _measurementWindow_Loaded.
        /// </summary>
        private void _capture96Table_main_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void _listBox_qnSamples2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void _listBox_qnSamples3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
