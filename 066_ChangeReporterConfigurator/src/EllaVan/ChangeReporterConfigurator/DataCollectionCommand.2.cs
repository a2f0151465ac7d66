/*
 * Adds a command state, an identifier and a time stamp to the partial DataCollectionCommand, all
 * as plain settable values.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public partial class DataCollectionCommand
    {
        /// <summary>
        /// This is a different type from DataCollectionStatus.State. Start is 0, so a new command's
        /// Command reads Start until it is set.
        /// </summary>
        public enum State
        {
            Start = 0,
            Stop,
        }

        private State _State;

        private Guid _identifier;

        /// <summary>
        /// Reads DateTime.MinValue until it is assigned.
        /// </summary>
        private DateTime _commandDateTime;

        public State Command
        {
            get { return _State; }
            set { _State = value; }
        }

        public Guid Identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }

        public DateTime CommandDateTime
        {
            get { return _commandDateTime; }
            set { _commandDateTime = value; }
        }
    }
}
