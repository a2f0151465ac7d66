using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class DataCollectionCommand
    {
        /// <summary>
        /// Values match the stored command strings Start and Stop.
        /// </summary>
        public enum State
        {
            Start,

            Stop
        }

        public State Command { get; set; }

        public Guid Identifier { get; set; }

        /// <summary>
        /// Local time, converted from the stored UTC value.
        /// </summary>
        public DateTime CommandDateTime { get; set; }
    }
}
