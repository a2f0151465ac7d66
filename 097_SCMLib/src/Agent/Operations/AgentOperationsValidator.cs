/*
 * Turns a client-supplied type name into an operation, refusing any type that does not carry
 * ApprovedSecureOperation. CreateOperation calls ValidateOperation, then invokes the type's
 * constructor that takes the session Guid.
 */
using System;
using SCMLib.Agent;
using System.Reflection;

namespace SCMLib.Agent.Operations
{
    static class AgentOperationsValidator
    {
        internal static Operation CreateOperation(string aTypeName, Guid aSessionId)
        {
            Type type = AgentOperationsValidator.ValidateOperation(aTypeName);
            // Activator finds only public constructors here; each approved class shown declares a
            // public constructor taking one Guid.
            return (Operation)Activator.CreateInstance(type, new object[]
			{
				aSessionId
			});
        }

        internal static Type ValidateOperation(string aTypeName)
        {
            Type operationApprovedType = null;
            Type type;
            try
            {
                // Type.GetType returns null for an unresolvable name, and a name without an
                // assembly is looked up only in the calling assembly and mscorlib.
                type = Type.GetType(aTypeName);
                if (type != null)
                {
                    if (Attribute.IsDefined(type, typeof(ApprovedSecureOperation)))
                    {
                        operationApprovedType = type;
                        return operationApprovedType;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.TraceInfo("Operation was not valid " + ex.Message);
            }
            // An unknown name, a missing attribute and a thrown exception all end here; only the
            // exception case is traced first.
            throw new AgentOperationException("Operation " + aTypeName + " is not approved");
        }
    }
}
