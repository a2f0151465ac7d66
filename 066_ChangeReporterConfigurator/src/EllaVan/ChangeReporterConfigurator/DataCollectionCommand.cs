using System;

namespace EllaVan.ChangeReporterConfigurator
{
    /// <summary>
    /// The State enum (values match the stored command strings Start and Stop), Command, Identifier
    /// and CommandDateTime (local time, converted from the stored UTC value) are in
    /// DataCollectionCommand.2.cs, which holds the same members.
    /// </summary>
    public partial class DataCollectionCommand
    {
    }
}
