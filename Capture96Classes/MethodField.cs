/*
 * Records where one well sits in a method: its field type, its index and its ID, all kept as a
 * plain serialisable record. The parameterless constructor starts it as undefiend with index 0 and
 * an empty ID. CloneMethodField copies all three values from another instance into this one.
 */
using System;

namespace Capture96Classes
{
    /// <summary>
    /// One well of a method: its type, its index (standard or patient number) and an optional ID.
    /// </summary>
    [Serializable()]
    public class MethodField
    {
        private FieldType _fieldTypeHandle;
        public FieldType FieldTypeHandle
        {
            get
            {
                return _fieldTypeHandle;
            }
            set
            {
                _fieldTypeHandle = value;
            }
        }

        private int _indexHandle;
        public int IndexHandle
        {
            get
            {
                return _indexHandle;
            }
            set
            {
                _indexHandle = value;
            }
        }

        private string _fieldID;
        public string FieldID
        {
            get
            {
                return _fieldID;
            }
            set
            {
                _fieldID = value;
            }
        }

        public MethodField()
        {
            this.FieldTypeHandle = FieldType.undefiend;
            this.IndexHandle = 0;
            this.FieldID = "";
        }

        public MethodField(FieldType fieldType, int index, string fieldID)
        {
            this.FieldTypeHandle = fieldType;
            this.IndexHandle = index;
            this.FieldID = fieldID;
        }

        /// <summary>
        /// Copies into this existing instance rather than returning a new one, so every holder of
        /// this reference sees the new values. methodField must not be null, because its properties
        /// are read without a check.
        /// </summary>
        public void CloneMethodField(MethodField methodField)
        {
            this.FieldTypeHandle = methodField.FieldTypeHandle;
            this.IndexHandle = methodField.IndexHandle;
            this.FieldID = methodField.FieldID;
        }
    }
}
