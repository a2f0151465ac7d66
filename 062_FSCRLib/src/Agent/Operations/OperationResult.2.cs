/*
 * Typed result that holds a TResult value next to the status and exception kept by the base;
 * ReturnedValue gives the same value as object to callers that only know the untyped base.
 */
using System;
using System.Xml.Serialization;


namespace FSCRLib.Agent.Operations
{
    [Serializable()]
    public class OperationResult<TResult> : OperationResult
    {
        #region Fields

        TResult returnedValue;

        #endregion Fields

        #region Methods

        /// <summary>
        /// This form leaves the operation id as Guid.Empty.
        /// </summary>
        public OperationResult()
        {
        }

        public OperationResult(Guid operationId)
            : base(operationId)
        {
        }

        #endregion Methods

        #region Properties

        public TResult ReturnedValueInternal
        {
            get { return this.returnedValue; }
            set { this.returnedValue = value; }
        }

        public override object ReturnedValue
        {
            get { return ReturnedValueInternal; }
        }

        #endregion Properties
    }
}
