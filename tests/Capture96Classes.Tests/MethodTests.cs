/*
 * Checks Method against plates built by TestMethods.CreateMethod: validation of good and bad
 * layouts, a save-and-read round trip, and cut-off ordering. A validation failure arrives as a
 * plain Exception whose Message is a key, so the tests match the key text. The ordering test calls
 * Validate, sets a CUT value and calls AddStandardSamplesToCalculationContext, in that order,
 * before it evaluates any cut-off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Capture96Classes.Tests
{
    public class MethodTests
    {
        [Fact]
        public void ValidMethodPassesAndListsItsControls()
        {
            Method method = TestMethods.CreateMethod(new CurveEquation_LLSR(), 5);

            Assert.True(method.Validate());
            StandardSample cut = method.StandardSampleList.Find(s => s.TypeHandle == FieldType.CUT);
            // Column 0 holds CUT in rows 2 and 3, and the expected PrecisionIndex of 2 matches
            // that pair.
            Assert.Equal(2, cut.PrecisionIndex);
            // QN, S and QV wells do not appear in this list, only the four control types.
            Assert.Equal(4, method.StandardSampleList.Count); // BLK, CUT, POS, NEG
        }

        [Fact]
        public void CutOffMayNameOnlyControlsOnThePlate()
        {
            Method method = TestMethods.CreateMethod(new CurveEquation_LLSR(), 5);
            // Index 1 held CUT*0.9, and the layout has no HPOS well yet, so validation must fail.
            method.CutOffList[1] = "HPOS*0.5";

            Exception ex = Assert.Throws<Exception>(() => method.Validate());
            Assert.Equal("methodValidationFormulaError", ex.Message);

            // HPOS on the plate in place of POS: the name POS inside HPOS asks for no POS well
            TestMethods.SetField(method, 0, 4, FieldType.HPOS, -1);
            Assert.True(method.Validate());
        }

        [Fact]
        public void StandardWellsWithTooFewConcentrationsFail()
        {
            Method method = TestMethods.CreateMethod(new CurveEquation_PCR(), 3);

            // With a PCR curve, three standards are too few for Validate.
            Exception ex = Assert.Throws<Exception>(() => method.Validate());
            Assert.Equal("methodValidationConcentrationError", ex.Message);
        }

        [Fact]
        public void SavedMethodReadsBackWhole()
        {
            Method method = TestMethods.CreateMethod(new CurveEquation_LogitLog(), 5);
            method.ValidationList.Add("CUT > NEG");
            method.MeasurementSettingsRef.MeasFilter = 450;
            method.MethodFieldMatrix[5][7].FieldID = "patient 7";
            string fileName = Path.GetTempFileName();

            method.SaveToFile(fileName);
            Method read = (Method)Serializer.DeserializeObjectFromFile(fileName, typeof(Method));

            // Row 7 of column 0 is the second QN well, so CreateMethod gave it index 7 - 5 = 2.
            Assert.Equal(FieldType.QN, read.MethodFieldMatrix[0][7].FieldTypeHandle);
            Assert.Equal(2, read.MethodFieldMatrix[0][7].IndexHandle);
            Assert.Equal("patient 7", read.MethodFieldMatrix[5][7].FieldID);
            Assert.Equal(method.CutOffList, read.CutOffList);
            Assert.Equal(new[] { "CUT > NEG" }, read.ValidationList);
            Assert.Equal(5, read.ConcentrationList.Count);
            Assert.Equal("S5", read.ConcentrationList[4].Name);
            // CreateMethod sets each concentration to 10 times its number, so S5 is 50.
            Assert.Equal(50, read.ConcentrationList[4].Value_concentration);
            Assert.IsType<CurveEquation_LogitLog>(read.CurveEquationRef);
            Assert.Equal(450, read.MeasurementSettingsRef.MeasFilter);
        }

        [Fact]
        public void CutOffsAreOrderedByTheirValueWithStandardSamplesInTheContext()
        {
            Method method = TestMethods.CreateMethod(new CurveEquation_LLSR(), 5);
            method.Validate();
            method.StandardSampleList.Find(s => s.TypeHandle == FieldType.CUT).Value = 2.0;
            method.AddStandardSamplesToCalculationContext();

            // CutOffList[1] is CUT*0.9, and with CUT at 2.0 it evaluates to 1.8.
            Assert.Equal(1.8, method.EvaluateCutOff(1), 9);
            method.OrderCutOffs();

            // Each category keeps the formula that follows it, and the pairs are sorted so the
            // larger threshold (2.2) comes first, while the closing positive label stays last.
            Assert.Equal(new[] { "grey", "CUT*1.1", "negative", "CUT*0.9", "positive" }, method.CutOffList);
            Assert.Equal(2.2, method.EvaluateCutOff(1), 9);

            // a category named twice keeps each pair together
            method.CutOffList = new List<string> { "grey", "CUT*0.9", "grey", "CUT*1.1", "positive" };
            method.OrderCutOffs();
            Assert.Equal(new[] { "grey", "CUT*1.1", "grey", "CUT*0.9", "positive" }, method.CutOffList);
        }
    }
}
