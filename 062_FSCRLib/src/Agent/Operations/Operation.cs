/*
 * Untyped base of the agent operations: it keeps the session id given by the caller and a fresh
 * operation id made at construction, and declares Perform, the returned-value kind and the result.
 * Two static helpers turn a type into its full name and a name back into a new instance, so an
 * operation type can travel as a string.
 */
using System;

namespace FSCRLib.Agent.Operations
{
    internal abstract class Operation : IOperation
    {
        #region Fields

        protected Guid sessionId;
        protected Guid operationId;

        #endregion Fields

        #region Methods

        protected Operation(Guid sessionId)
        {
            this.operationId = Guid.NewGuid();
            this.sessionId = sessionId;
        }

        public abstract void Perform(object param);

        #endregion Methods

        #region Properties

        public Guid SessionId
        {
            get { return this.sessionId; }
        }

        public Guid OperationId
        {
            get { return this.operationId; }
        }

        public abstract ReturnedValueType ReturnedValueType
        {
            get;
        }

        public abstract OperationResult OperationResult
        {
            get;
        }

        #endregion Properties

        #region StaticMethods

        public static Operation GetInstanceFromTypeName(string typeName, params object[] args)
        {
            // Type.GetType resolves a bare full name only in the calling assembly or mscorlib. An
            // unknown name yields null, and CreateInstance then throws ArgumentNullException; args
            // must match a constructor of that type.
            return (Operation)Activator.CreateInstance(Type.GetType(typeName), args);
        }

        public static string GetStringFromType(Type type)
        {
            return type.FullName;
        }

        #endregion StaticMethods
    }
}
