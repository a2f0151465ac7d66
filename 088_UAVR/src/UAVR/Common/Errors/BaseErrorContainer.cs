using System;
using System.Collections.Generic;

namespace UAVR.Common.Errors
{
    /// <summary>
    /// Collects the errors met along the way instead of stopping on them.
    /// </summary>
    public abstract class BaseErrorContainer : IErrorContainer
    {
        private readonly List<Error> _errors = new List<Error>();

        public bool HasError
        {
            get { return _errors.Count > 0; }
        }

        public IEnumerable<Error> Errors
        {
            get { return _errors; }
        }

        protected void AddError(string message)
        {
            AddError(message, null);
        }

        protected void AddError(string message, Exception exception)
        {
            _errors.Add(new Error(message, exception));
        }
    }
}
