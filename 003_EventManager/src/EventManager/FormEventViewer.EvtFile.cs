namespace EventManager
{
    using System;
    using System.IO;

    public partial class FormEventViewer
    {
        public partial class EvtFile
        {
            /// <summary>
            /// Creates the .evt file: the log file header (its totals rewritten by Close) and the
            /// end-of-file record kept until Close appends it. Records between fromDate and toDate
            /// are numbered from 1.
            /// </summary>
            public EvtFile(string path, DateTime fromDate, DateTime toDate)
            {
                const uint headerSize = 0x30;
                this.header = new uint[] { headerSize, 0x654c664c, 1, 1, headerSize, headerSize, 1, 0, 0, 0, 0, headerSize };
                this.eofRecord = new uint[] { 0x28, 0x11111111, 0x22222222, 0x33333333, 0x44444444, headerSize, headerSize, 1, 0, 0x28 };
                this.fromDate = fromDate;
                this.toDate = toDate;
                this.m_uCurRN = 1;
                this.stream = new FileStream(path, FileMode.Create, FileAccess.Write);
                this.writer = new BinaryWriter(this.stream, System.Text.Encoding.Unicode);
                foreach (uint value in this.header)
                {
                    this.writer.Write(value);
                }
            }
        }
    }
}
