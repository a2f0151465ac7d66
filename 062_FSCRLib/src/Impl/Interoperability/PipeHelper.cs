/*
 * Opens the client end of a named pipe for writing, reaching the pipe types through reflection on
 * System.Core. Before connecting, it sets the stream's private _impersonationLevel field to
 * Identification, the level under which a server may identify the client but not impersonate it.
 * Exceptions thrown by Connect are unwrapped from TargetInvocationException, so callers see the
 * original error.
 */
using System.IO.Pipes;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;

namespace FSCRLib.Impl.Interoperability
{
    internal class PipeHelper
    {
        internal PipeHelper() {
            LoadReflectionInfo();
        }

        private void LoadReflectionInfo() {
            Assembly asmSystemCore = Assembly.LoadWithPartialName("System.Core");
            m_PipeClass = asmSystemCore.GetType("System.IO.Pipes.NamedPipeClientStream", true);
            m_PipeDuplexClass = asmSystemCore.GetType("System.IO.Pipes.PipeDirection", true);
            m_PipeOptionsClass = asmSystemCore.GetType("System.IO.Pipes.PipeOptions", true);
        }

        public System.IO.Stream OpenClientOutputStream(string serverNameStr, string pipeNameStr) {
            // PipeDirection.Out and PipeOptions.None are converted by value into the reflected
            // enum types.
            object npcs = System.Activator.CreateInstance(m_PipeClass, serverNameStr, pipeNameStr,
                                                  System.Enum.ToObject(m_PipeDuplexClass, (int)PipeDirection.Out),
                                                  System.Enum.ToObject(m_PipeOptionsClass, (int)PipeOptions.None));
            // The parameterless Connect overload is chosen, which waits without a timeout.
            MethodInfo connect = m_PipeClass.GetMethod("Connect", new System.Type[0]);
            m_PipeClass.GetField("_impersonationLevel", BindingFlags.NonPublic | BindingFlags.Instance).
                SetValue(npcs, (int)TokenImpersonationLevel.Identification);
            try {
                connect.Invoke(npcs, null);
            }
            catch (TargetInvocationException e) {
                throw e.InnerException;
            }
            return (System.IO.Stream)npcs;
        }

        private System.Type m_PipeClass;
        private System.Type m_PipeDuplexClass;
        private System.Type m_PipeOptionsClass;
    }
}
