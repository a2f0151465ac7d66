using System;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;

namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Common
{
    /// <summary>
    /// How reading one source ended: the position reached, or the error that stopped it.
    /// </summary>
    public class SourceCollectResult
    {
        public IServer Server { get; set; }

        public ISourceInfo SourceInfo { get; set; }

        public IPositionInfo PositionInfo { get; set; }

        public Exception Error { get; set; }

        public string Warning { get; set; }

        public bool HasError => Error != null;

        public bool HasWarning => !string.IsNullOrEmpty(Warning);
    }
}
