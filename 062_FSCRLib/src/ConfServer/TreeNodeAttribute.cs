/*
 * Pairs a name, fixed in the constructor, with a value of any type that can be replaced later.
 */
namespace FSCRLib.ConfServer
{
	internal class TreeNodeAttribute
	{
		public TreeNodeAttribute(string name)
		{
			this.name = name;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public object Value
		{
			get
			{
				return this.value;
			}
			set
			{
				this.value = value;
			}
		}

		private string name;

		private object value;
	}
}
