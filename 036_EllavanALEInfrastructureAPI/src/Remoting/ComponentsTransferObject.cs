/*
 * Bundles an array of components of type T with error fields, so a result and any failure travel
 * as one object. All four properties are plain read-write wrappers with no checks, so Components
 * may be null.
 */
namespace Ellavan.ALE.Infrastructure.API.Remoting
{
    public class ComponentsTransferObject<T>
    {
        private bool isUnhandledError;
        public bool IsUnhandledError
        {
            get { return isUnhandledError; }
            set { isUnhandledError = value; }
        }

        private string error;
        public string Error
        {
            get { return error; }
            set { error = value; }
        }

        private string errorTrace;
        public string ErrorTrace
        {
            get { return errorTrace; }
            set { errorTrace = value; }
        }

        private T[] components;
        public T[] Components
        {
            get { return components; }
            set { components = value; }
        }
    }
}
