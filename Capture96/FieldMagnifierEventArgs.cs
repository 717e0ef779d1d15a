using System;
using Capture96Classes;
namespace Capture96
{
    /// <summary>
    /// Details of the hovered well. border_MouseLeave sends Value -1, Index -1, type undefiend and null
    /// Information to mean that no well is hovered.
    /// </summary>
    public class FieldMagnifierEventArgs : EventArgs
    {
        private double fieldValue;
        private FieldType fieldType;
        private int index;
        private object information;

        public double Value
        {
            get { return fieldValue; }
            set { fieldValue = value; }
        }

        public FieldType FieldTypeHandle
        {
            get { return fieldType; }
            set { fieldType = value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        public object Information
        {
            get { return information; }
            set { information = value; }
        }
    }
}
