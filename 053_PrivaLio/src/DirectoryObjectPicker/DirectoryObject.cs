/*
 * Holds a directory entry's name, path, schema class name and upn, all set once by the constructor
 * and exposed only through read-only properties.
 */
namespace PrivaLio.DirectoryObjectPicker
{
	public class DirectoryObject
	{
		private string _path;
		private string _schemaClassName;
		private string _name;
		private string _upn;

		/// <summary>
		/// Arguments are stored exactly as given, with no null checks; the order is name before
		/// path.
		/// </summary>
		public DirectoryObject(string name, string path, string schemaClass, string upn)
		{
			_name = name;
			_path = path;
			_schemaClassName = schemaClass;
			_upn = upn;
		}
		public string Path {
			get {
				return _path;
			}
		}
		public string SchemaClassName {
			get {
				return _schemaClassName;
			}
		}
		public string Name {
			get {
				return _name;
			}
		}
		public string Upn {
			get {
				return _upn;
			}
		}
    }
}
