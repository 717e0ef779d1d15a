/*
 * Holds one plate method: a 12 by 8 matrix of typed fields, cutoff and validation formula lists,
 * concentration and standard-sample lists, a curve equation, measurement settings, and a Flee
 * expression context in which formulas are evaluated. Validate rebuilds the standard-sample list
 * from the matrix and checks that every control type named in a cutoff formula occurs on the
 * plate. After gathering, CalculateFieldInformationLists and AverageBlanksBeforeSubstraction
 * average the values in place. AddStandardSamplesToCalculationContext then publishes them as
 * formula variables, which EvaluateCutOff and OrderCutOffs need before they can compile formulas.
 * Field changes are relayed to subscribed windows through MethodFieldUpdatedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using Flee.PublicTypes;
using System.Xml.Serialization;

namespace Capture96Classes
{
    [Serializable()]
    public class Method
    {
        #region Properties

        private Settings.MeasurementSettings _measurementSettingsRef;
        public Settings.MeasurementSettings MeasurementSettingsRef
        {
            get
            {
                return _measurementSettingsRef;
                
            }

            set
            {
                _measurementSettingsRef = value;
            }
        }



        /// <summary>
        /// Alternates classification and formula: even indices hold classifications, odd indices
        /// hold cutoff formulas, and one final classification follows the last formula, so a
        /// non-empty list has an odd count. Validate, OrderCutOffs and EvaluateCutOff all index it
        /// this way.
        /// </summary>
        private List<string> _cutOffList;
        public List<string> CutOffList
        { 
            get 
            {
                return _cutOffList;
            }

            set
            {
                _cutOffList = value;
            }
        }


        private List<string> _validationList;
        public List<string> ValidationList
        {
            get
            {
                return _validationList;
            }

            set
            {
                _validationList = value;
            }
        }

        
        private List<Concentration> _concentrationList;
        public List<Concentration> ConcentrationList
        {
            get
            {
                return _concentrationList;
            }

            set
            {
                _concentrationList = value;
            }
        }

         
        private List<StandardSample> _standardSampleList;
        public List<StandardSample> StandardSampleList
        {
            get
            {
                return _standardSampleList;
            }

            set
            {
                _standardSampleList = value;
            }
        }

        
        /// <summary>
        /// Neither constructor assigns this list, so it stays null until a caller sets it.
        /// </summary>
        private List<Blanks> _blanks;
        public List<Blanks> Blanks
        {
            get
            {
                return _blanks;
            }

            set
            {
                _blanks = value;
            }
        }

        
        private CurveEquation _curveEquationRef;
        public CurveEquation CurveEquationRef
        {
            get
            {
                return _curveEquationRef;
            }

            set
            {
                _curveEquationRef = value;
            }
        }


        /// <summary>
        /// Outer index 0 to 11, inner index 0 to 7, as built by InitMethodFieldMatrix; Validate and
        /// WriteAllStandardSamplesInList loop over exactly these bounds.
        /// </summary>
        private MethodField[][] _methodFieldMatrix;
        public MethodField[][] MethodFieldMatrix
        {
            get
            {
                return _methodFieldMatrix;
            }

            set
            {
                _methodFieldMatrix = value;
            }
        }


        private Flee.PublicTypes.ExpressionContext _calculationContext;
        /// <summary>
        /// Not serialized. The parameterless constructor, which XmlSerializer runs when loading,
        /// builds a fresh context, so formula variables added earlier are not kept across a save
        /// and load.
        /// </summary>
        [XmlIgnore]
        public Flee.PublicTypes.ExpressionContext CalculationContext
        {
            get
            {
                return _calculationContext;
            }

            set
            {
                _calculationContext = value;
            }
        }

        // separators used by the formula parser
        [XmlIgnore]
        public static char DecimalSeperator = '.';
        /// <summary>
        /// Both separators are read only when a context is created, so changing them affects only
        /// contexts initialised afterwards; with ';' a formula calls Avg(POS;NEG).
        /// </summary>
        [XmlIgnore]
        public static char FunctionSeperator = ';';

        #endregion

        #region Event
        // all windows that show the Method require updates or even a close, when the method was changed
        public delegate void dMethodFieldUpdated(object sender, MethodFieldUpdatedEventArgs e);
        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of binary serialization.
        /// </summary>
        [field:NonSerializedAttribute()]
        public event dMethodFieldUpdated MethodFieldUpdatedEvent;



        #endregion

        #region Constructors

        /// <summary>
        /// Starts with a CurveEquation_PCR, default settings and empty lists; Blanks is the one
        /// list left null.
        /// </summary>
        public Method()
        {
            InitMethodFieldMatrix(out _methodFieldMatrix);
            CutOffList = new List<string>();
            ValidationList = new List<string>();

            ConcentrationList = new List<Concentration>();
            StandardSampleList = new List<StandardSample>();

            CurveEquationRef = new CurveEquation_PCR();

            InitCalculationContext();
            MeasurementSettingsRef = new Settings.MeasurementSettings();
        }

        /// <summary>
        /// Builds the same defaults, then takes seven settings from the argument into its own
        /// MeasurementSettings instance. Other settings keep the defaults of a new instance, and
        /// reassigning properties on the argument afterwards does not affect this method.
        /// </summary>
        public Method(Settings.MeasurementSettings measurementSettingsRef)
        {
            InitMethodFieldMatrix(out _methodFieldMatrix);
            CutOffList = new List<string>();
            ValidationList = new List<string>();

            ConcentrationList = new List<Concentration>();
            StandardSampleList = new List<StandardSample>();

            CurveEquationRef = new CurveEquation_PCR();

            InitCalculationContext();
            MeasurementSettingsRef = new Settings.MeasurementSettings();
            // copy the settings into measurementsettings 
            MeasurementSettingsRef.MeasFilter = measurementSettingsRef.MeasFilter;
            MeasurementSettingsRef.RefFilter = measurementSettingsRef.RefFilter;
            MeasurementSettingsRef.ShakeTime_secs = measurementSettingsRef.ShakeTime_secs;
            MeasurementSettingsRef.ShakeModeHandle = measurementSettingsRef.ShakeModeHandle;
            MeasurementSettingsRef.IsSP = measurementSettingsRef.IsSP;
            MeasurementSettingsRef.IsTiter = measurementSettingsRef.IsTiter;
            MeasurementSettingsRef.MeasurementID = measurementSettingsRef.MeasurementID;

        }

        #endregion

        #region Methods

        /// <summary>
        /// Meant to be attached as a handler; it forwards the original sender and arguments and
        /// does nothing when no window has subscribed.
        /// </summary>
        public void MethodFieldUpdatedEventFunction(object sender, MethodFieldUpdatedEventArgs e)
        {
            // notify all attache windows (Grid, MethodFieldEditor)
            if(MethodFieldUpdatedEvent !=null) MethodFieldUpdatedEvent(sender, e);
        }

        /// <summary>
        /// Builds 12 arrays of 8 new MethodField objects, so every position holds a distinct
        /// instance rather than null; the constructors pass the backing field as the out target.
        /// </summary>
        public void InitMethodFieldMatrix(out MethodField[][] methodFieldMatrix)
        {
            int i;
            int j;

            methodFieldMatrix = new MethodField[12][];


            for (i = 0; i < 12; i++)
            {
                // sizeof is C not C#, therefore hardcoded value 8
                MethodField[] matrixRows = new MethodField[8];
                for (j = 0; j < 8; j++)
                    matrixRows[j] = new MethodField();
                methodFieldMatrix[i] = matrixRows;
            }

        }

        // this function initializes the valid members and functions that can be used within the
        // CutOffFormulas and ValidationFormulas
        public void InitCalculationContext()
        {
            // init calculation context
            CalculationContext = new Flee.PublicTypes.ExpressionContext();
            // add the std Math-class to the functions so that cos, sin, pow, exp, ... can be used in formulas
            CalculationContext.Imports.AddType(typeof(Math));
            // add the class StaticMathFunctions for all user defined function, eg. Avg, Std etc.
            CalculationContext.Imports.AddType(typeof(StaticMathFunctions));

            //  hackish but functional we use the decimel seperator from the static variable.
            // this variable is defined in Method.cs as a public field
            CalculationContext.ParserOptions.DecimalSeparator = Method.DecimalSeperator;
            CalculationContext.ParserOptions.FunctionArgumentSeparator = FunctionSeperator;
            CalculationContext.ParserOptions.RecreateParser();
        }

        //- saving and loading

        public void SaveToFile(string fileName)
        {
            Serializer.SerializeObjectToFile(this, fileName);
        }

        // this function evaluates if all predefined variables exist in all
        // paths (hardwired and formula based)
        // if not this will result in a exception (formula error)
        public bool Validate()
        {
            // Rebuilding the list first makes the check reflect the current matrix, but it also
            // resets every standard sample Value to 0 and recounts its PrecisionIndex.
            WriteAllStandardSamplesInList();
            int j;

            // Starting at 1 and stepping by 2 visits only the formulas and skips the
            // classifications at even indices.
            for (j = 1; j < CutOffList.Count; j += 2)
            {
                string[] fieldTypes = Enum.GetNames(typeof(FieldType));

                for (int i = 0; i < fieldTypes.Length; i++)
                {

                    string fieldType = fieldTypes[i];
                    // These types are skipped because WriteAllStandardSamplesInList never adds
                    // them, so they could never be found below.
                    if ((fieldType != "S") && (fieldType != "undefiend") && (fieldType != "QN") && (fieldType != "QV"))
                    {
                        // The word boundaries match whole names only. For the formula LPOS*2 the
                        // pattern for POS does not match, because L and P are both word
                        // characters, while the pattern for LPOS does.
                        if (System.Text.RegularExpressions.Regex.IsMatch(CutOffList[j], @"\b" + fieldType + @"\b"))
                        {
                            // A control type named in a formula but absent from the plate would
                            // never be added as a variable by
                            // AddStandardSamplesToCalculationContext, so validation fails here.
                            if (StandardSampleList.Exists(element => element.TypeHandle == (FieldType)Enum.Parse(typeof(FieldType), fieldType)) == false)
                                throw new Exception("methodValidationFormulaError");
                        }
                    }

                }
            }

            //1) das System verhindert, dass fehlerhafte Methoden gestartet werden (analog KIT Version)

            // evaluation of ConcentrationRelevant
            bool concentrationRelevant = false;
            // Any S or QN field makes the concentration list subject to the check by
            // CurveEquationRef below.
            for (int i = 0; i < 12; i++)
            {
                for (int j1 = 0; j1 < 8; j1++)
                {
                    MethodField entry = _methodFieldMatrix[i][j1];

                    if ((entry.FieldTypeHandle == FieldType.QN) || (entry.FieldTypeHandle == FieldType.S))
                    { concentrationRelevant = true; }
                }
            }
            if (concentrationRelevant)
            {
                if (!CurveEquationRef.ValidateConcentrationCount(ConcentrationList))
                    throw new Exception("methodValidationConcentrationError");
            }

            // Validate never returns false; every failure is raised as an exception whose message
            // is a key string.
            return true;

        }
        #endregion

        /// <summary>
        /// Collects one StandardSample per field type other than undefiend, S, QN and QV. The first
        /// field of a type creates the entry with PrecisionIndex 1, and each further field adds 1.
        /// Example: three POS fields and two BLK fields give POS with PrecisionIndex 3 and BLK with
        /// 2, both with Value 0.
        /// </summary>
        private void WriteAllStandardSamplesInList()
        {
            StandardSampleList.Clear();

            for (int i = 0; i < 12; i++)
            {
                for (int j = 0; j < 8; j++)
                {

                    MethodField methodField = _methodFieldMatrix[i][j];
                    if ((methodField.FieldTypeHandle != FieldType.undefiend)
                        && (methodField.FieldTypeHandle != FieldType.S)
                        && (methodField.FieldTypeHandle != FieldType.QN)
                        && (methodField.FieldTypeHandle != FieldType.QV))
                    {
                        StandardSample standardSample;
                        standardSample =
                            StandardSampleList.Find(element => element.TypeHandle == methodField.FieldTypeHandle);
                        if (standardSample == null)
                        {
                            //- append to StandardSample
                            StandardSampleList.Add(new StandardSample()
                            {
                                Value = 0,
                                PrecisionIndex = 1,
                                TypeHandle = methodField.FieldTypeHandle
                            });
                        }
                        else
                        {
                            standardSample.PrecisionIndex += 1;
                        }
                    }
                }
            }
        }

        // Concentration and Standard sample are gathered during measurement, the average of the precision indexes
        // must be calculated, additionally the blanks are calculated
        public void CalculateFieldInformationLists()
        {
            //- ConcentrationList
            ConcentrationList.ForEach(delegate(Concentration concentration) { concentration.Value_measurement /= concentration.PrecisionIndex; });

            // BLK is skipped because AverageBlanksBeforeSubstraction divides it separately;
            // running both divides every entry exactly once. The divisions happen in place, so a
            // second call divides again. Example: POS with Value 2.4 and PrecisionIndex 3 becomes
            // 0.8.
            foreach (StandardSample standardSample in StandardSampleList)
            {
                if (standardSample.TypeHandle != FieldType.BLK)
                {
                    standardSample.Value /= standardSample.PrecisionIndex;
                }
            }
        }

        public void AverageBlanksBeforeSubstraction()
        {
            foreach (StandardSample standardSample in StandardSampleList)
            {
                if (standardSample.TypeHandle == FieldType.BLK)
                {
                    standardSample.Value /= standardSample.PrecisionIndex;
                }
            }
        }

        /// <summary>
        /// Publishes each standard sample as a formula variable named after its type, such as POS,
        /// holding its Value at this call. Formulas compiled by EvaluateCutOff can use these names
        /// only after this runs. The names are distinct because the list holds one entry per type.
        /// </summary>
        public void AddStandardSamplesToCalculationContext()
        {
            foreach (StandardSample standardSample in StandardSampleList)
            {
                if (standardSample.TypeHandle != FieldType.undefiend)
                {
                    //- add element to CalculationContext
                    CalculationContext.Variables.Add(standardSample.TypeHandle.ToString(), standardSample.Value);
                }
            }
        }

        // if we do not take care about the right order of the cutoffs in the methode, here we will reorganize them
        public void OrderCutOffs()
        {
            // An empty list is left unchanged.
            if (CutOffList.Count <= 0) return;

            List<string> cutOffListOrdered = new List<string>();
            // Selection by repeated maximum: each pass moves the pair whose formula evaluates
            // highest to the output, until only the trailing classification is left.
            while (CutOffList.Count > 1)
            {
                // Only odd indices are candidates. On a tie the earlier pair wins, because only a
                // strictly larger value replaces the current choice.
                int highestCutOffIndex = 1;
                for (int i = 1; i < CutOffList.Count; i = i + 2)
                {
                    if (EvaluateCutOff(highestCutOffIndex) < EvaluateCutOff(i))
                    {
                        highestCutOffIndex = i;
                    }
                }
                string classification = CutOffList[highestCutOffIndex - 1];
                string cutOffExpression = CutOffList[highestCutOffIndex];

                cutOffListOrdered.Add(classification);
                cutOffListOrdered.Add(cutOffExpression);

                // Removing the whole pair keeps the classification, formula pattern, so odd
                // indices still point at formulas on the next pass.
                CutOffList.RemoveRange(highestCutOffIndex - 1, 2);
            }
            // Example: [A, 2*POS, B, NEG, C] with POS = 1 and NEG = 0.5 stays in that order; with
            // NEG = 3 the NEG pair moves first, giving [B, NEG, A, 2*POS, C].
            cutOffListOrdered.Add(CutOffList[0]);
            // The property now refers to a new list, so references held to the previous list do
            // not see the new order.
            CutOffList = cutOffListOrdered;
        }

        // evaluate helper function, just calculating the values of the cutoffs
        public double EvaluateCutOff(int cutIndex)
        {
            // and here we evaluate the formulas

            IGenericExpression<double> ceq;

            // create equations to check
            ceq = CalculationContext.CompileGeneric<double>(CutOffList[cutIndex]);
            // The formula is compiled anew on every call against the current variables; callers
            // pass odd indices, where the formulas sit.
            return ceq.Evaluate();

        }
        

    }
}
// Method.cs
