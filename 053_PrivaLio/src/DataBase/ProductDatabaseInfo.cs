/*
 * Pairs a product's numeric id with its name, as plain data with settable properties.
 */
using System.Diagnostics;

namespace PrivaLio.Database
{
	public class ProductDatabaseInfo
	{
		public ProductDatabaseInfo()
		{
		}

		/// <summary>
		/// A null name passed here replaces the empty-string default, so ProductName can return
		/// null.
		/// </summary>
		public ProductDatabaseInfo(int productId, string productName)
		{
			this.productId = productId;
			this._productName = productName;
		}

		public string ProductName
		{
			get
			{
				return this._productName;
			}
			set
			{
				this._productName = value;
			}
		}

		public int ProductId
		{
			get
			{
				return this.productId;
			}
			set
			{
				this.productId = value;
			}
		}

		/// <summary>
		/// The ProductId property reads and writes this public field, so code using either one sees
		/// the same value.
		/// </summary>
		public int productId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _productName = string.Empty;
	}
}
