/*
 * Event data naming an OperationBlockType and an estimated duration in milliseconds.
 */
using System;

namespace Capture96Classes
{
	public class OperationBlockEventArgs : EventArgs
	{
        private OperationBlockType _type;
        private int _estimatedDuration_ms;
        
        public OperationBlockType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        /// <summary>
        /// Stored as given with no range check, so the -1 set by the parameterless constructor
        /// passes through unchanged.
        /// </summary>
        public int EstimatedDuration_ms
        {
            get
            {
                return _estimatedDuration_ms;
            }
            set
            {
                _estimatedDuration_ms = value;
            }
        }

        /// <summary>
        /// With no arguments, the type is OperationBlockType.Undefiend and the duration is -1; the
        /// two-argument constructor sets the caller's values instead.
        /// </summary>
        public OperationBlockEventArgs()
		{
            this.Type = OperationBlockType.Undefiend;
            this.EstimatedDuration_ms = -1;
		}

        public OperationBlockEventArgs(OperationBlockType type, int estimatedDuration_ms)
        {
            this.Type = type;
            this.EstimatedDuration_ms = estimatedDuration_ms;
        }
    }
}
