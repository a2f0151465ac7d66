/*
 * Exception for a failed read or write of an element at a path. Its message fills the Read or
 * Write resource template with the path and the inner exception's message, and the path is kept
 * for callers.
 */
using System;

namespace FSCRLib.ConfServer
{
	[Serializable]
	internal class TreeNodeTranslateException : Exception
	{
		public TreeNodeTranslateException(string path, TreeNodeTranslateException.Operation operation, Exception ex) : base(Funcs.CurrentCultureFormatter(TreeNodeTranslateException.GetMessageTemplate(operation), new object[]
		{
			path,
			ex.Message
		}), ex)
		{
			this.path = path;
		}

		public string TargetPath
		{
			get
			{
				return this.path;
			}
			set
			{
				this.path = value;
			}
		}

		private static string GetMessageTemplate(TreeNodeTranslateException.Operation operation)
		{
			if (operation == TreeNodeTranslateException.Operation.Read)
			{
				return Properties.Resources.ConfServerReadElementError;
			}
			// Any Operation value other than Read or Write, such as one cast from an integer,
			// throws here from inside the constructor's base call.
			if (operation != TreeNodeTranslateException.Operation.Write)
			{
				throw new ArgumentOutOfRangeException("operation", operation, string.Empty);
			}
			return Properties.Resources.ConfServerWriteElementError;
		}

		private string path;

		public enum Operation
		{
			Read,
			Write
		}
	}
}
