/*
 * Maps typed values onto an AcTreeNode tree and back. WriteContainer finds or creates named child
 * nodes, and WritePrimitive stores a value as a named attribute in a storable form.
 * TryReadPrimitive reverses that form for the same Type, so a write and its later read must use
 * the same type. Each write ends in UpdateCs, which sends the touched node to the config server if
 * one was given. Child nodes obtained while listing or removing are disposed here once their name
 * has been read or their removal is done.
 */
using System.Collections.Generic;
using System.Collections;
using System;
using Ellavan.AuditCore;

namespace FSCRLib.ConfServer
{
	/// <summary>
	/// Implements INodeTranslator for AcTreeNode; its only state is the optional configServer link.
	/// </summary>
	internal class AcTreeNodeWriter : INodeTranslator<AcTreeNode>
	{
		// Fields
		private IConfigServer configServer;

		// Methods
		internal AcTreeNodeWriter(IConfigServer configServer)
		{
			// May be null; UpdateCs then skips every server write, so changes stay in the tree
			// alone.
			this.configServer = configServer;
		}

		/// <summary>
		/// Shorthand that reuses a child of that name if one is present and creates it otherwise.
		/// </summary>
		protected AcTreeNode WriteContainer(string name, AcTreeNode parent)
		{
			return this.WriteContainer(name, parent, WriteMode.UseExisting);
		}

		public AcTreeNode WriteContainer(string name, AcTreeNode parent, WriteMode mode)
		{
			AcTreeNode item;
			if (parent.TryGetChildByName(name, out item) && (mode != WriteMode.RequireExisting))
			{
				if (mode == WriteMode.RequireNew)
				{
					// RequireNew refuses an existing child, and the exception message is that
					// child's name.
					throw new InvalidOperationException(item.Name);
				}
				if (((mode != WriteMode.UseExisting) && (mode != WriteMode.RequireExisting)) && (mode == WriteMode.OverwriteExisting))
				{
					// OverwriteExisting detaches and disposes the old child, then creates a fresh,
					// empty one under the same name, so none of the old attributes or children
					// survive.
					parent.RemoveChild(item);
					item.Dispose();
					item = parent.CreateChild(name);
				}
			}
			else
			{
				// Reached when no child of that name exists, and also whenever the mode is
				// RequireExisting, which throws here with the requested name.
				if (mode == WriteMode.RequireExisting)
				{
					throw new InvalidOperationException(name);
				}
				switch (mode)
				{
					case WriteMode.UseExisting:
					case WriteMode.RequireNew:
					case WriteMode.OverwriteExisting:
						{
							item = parent.CreateChild(name);
							break;
						}
				}
			}
			// The returned node is sent to the server as a container, whether it was reused or
			// new.
			this.UpdateCs(item, EnumStoreMode.Container);
			return item;
		}

		public void WritePrimitive(Type type, string name, object value, AcTreeNode node)
		{
			// A null value adds no attribute and sends nothing to the server, so a later
			// TryReadPrimitive for this name returns false.
			if (value == null)
			{
				return;
			}
			// The attribute is added before the type switch, so for DBNull it stays with no value
			// set, and for an unsupported type it is already added when the exception is thrown.
			IACNodeAttribute itemAttribute = node.AddAttribute(name);
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean:
					{
						itemAttribute.SetValue((bool)value);
						break;
					}
				case TypeCode.Char:
					{
						// A char is kept as a one-character string, and StringToChar checks that
						// length on read.
						itemAttribute.SetValue(CharToString((char)value));
						break;
					}
				case TypeCode.SByte:
					{
						// Types narrower than int are widened to int here, and TryReadPrimitive
						// narrows them back.
						itemAttribute.SetValue((int)((sbyte)value));
						break;
					}
				case TypeCode.Byte:
					{
						itemAttribute.SetValue((int)((byte)value));
						break;
					}
				case TypeCode.Int16:
					{
						itemAttribute.SetValue((int)((short)value));
						break;
					}
				case TypeCode.UInt16:
					{
						itemAttribute.SetValue((int)((ushort)value));
						break;
					}
				case TypeCode.Int32:
					{
						itemAttribute.SetValue((int)value);
						break;
					}
				case TypeCode.UInt32:
					{
						itemAttribute.SetValue((uint)value);
						break;
					}
				case TypeCode.Int64:
					{
						itemAttribute.SetValue((long)value);
						break;
					}
				case TypeCode.UInt64:
					{
						itemAttribute.SetValue((ulong)value);
						break;
					}
				case TypeCode.Single:
					{
						// The float is stored as its raw IEEE 754 bit pattern, so it round-trips
						// exactly; for example, 1.0f is stored as 1065353216.
						itemAttribute.SetValue(SingleToInt32Bits((float)value));
						break;
					}
				case TypeCode.Double:
					{
						itemAttribute.SetValue(BitConverter.DoubleToInt64Bits((double)value));
						break;
					}
				case TypeCode.DateTime:
					{
						// Only the ticks are stored, so the DateTimeKind is dropped.
						itemAttribute.SetValue(DateTimeToTicks((DateTime)value));
						break;
					}
				case TypeCode.String:
					{
						itemAttribute.SetValue((string)value);
						break;
					}
				case TypeCode.DBNull:
					{
						break;
					}
				case TypeCode.Decimal:
				// Decimal and every other type code, such as Object, are rejected with the type
				// name as the message.
				default:
					{
						throw new ArgumentOutOfRangeException(type.ToString());
					}
			}
			// The node that owns the new attribute is sent to the server in primitive mode.
			this.UpdateCs(node, EnumStoreMode.Primitive);
		}

		/// <summary>
		/// The foreach casts each element to TOutput, so an element of another type throws
		/// InvalidCastException.
		/// </summary>
		private static TOutput[] ToArray<TOutput>(IEnumerable items)
		{
			List<TOutput> list = new List<TOutput>();
			foreach (TOutput item in items)
			{
				list.Add(item);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Casts each element to TInput and stores the converter's result, keeping the input order.
		/// </summary>
		private static TOutput[] ToArray<TInput, TOutput>(IEnumerable items, Converter<TInput, TOutput> converter)
		{
			List<TOutput> list = new List<TOutput>();
			foreach (TInput item in items)
			{
				list.Add(converter(item));
			}
			return list.ToArray();
		}

		private static int SingleToInt32Bits(float value)
		{
			// Reinterprets the float's four bytes as an int with no numeric conversion;
			// Int32BitsToSingle undoes it.
			return BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
		}

		private static float Int32BitsToSingle(int value)
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
		}

		private static string CharToString(char value)
		{
			return value.ToString();
		}

		private static char StringToChar(string value)
		{
			// An empty string and a longer one are both rejected; a null string fails earlier, on
			// Length.
			if (value.Length != 1)
			{
				throw new ArgumentOutOfRangeException(v.mv(912387320), (object)value, null);
			}
			return value[0];
		}

		private static long DateTimeToTicks(DateTime value)
		{
			return value.Ticks;
		}

		private static DateTime TicksToDateTime(long ticks)
		{
			// The ticks are kept but the kind is always Utc, so a Local value that was written
			// reads back marked Utc.
			return new DateTime(ticks, DateTimeKind.Utc);
		}

		public bool TryReadPrimitive(Type type, string name, AcTreeNode node, out object value)
		{
			value = null;
			IACNodeAttribute item = null;
			// A missing attribute yields false with value left null, while a present attribute of
			// an unsupported type throws instead.
			if (!node.TryGetAttributeByName(name, out item))
			{
				return false;
			}
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean:
					{
						value = item.GetBool();
						break;
					}
				case TypeCode.Char:
					{
						value = StringToChar(item.GetString());
						break;
					}
				case TypeCode.SByte:
					{
						// Reads the int written by WritePrimitive and casts it down to the
						// requested narrow type.
						value = (sbyte)item.GetInt32();
						break;
					}
				case TypeCode.Byte:
					{
						value = (byte)item.GetInt32();
						break;
					}
				case TypeCode.Int16:
					{
						value = (short)item.GetInt32();
						break;
					}
				case TypeCode.UInt16:
					{
						value = (ushort)item.GetInt32();
						break;
					}
				case TypeCode.Int32:
					{
						value = item.GetInt32();
						break;
					}
				case TypeCode.UInt32:
					{
						value = item.GetUInt32();
						break;
					}
				case TypeCode.Int64:
					{
						value = item.GetInt64();
						break;
					}
				case TypeCode.UInt64:
					{
						value = item.GetUInt64();
						break;
					}
				case TypeCode.Single:
					{
						value = Int32BitsToSingle(item.GetInt32());
						break;
					}
				case TypeCode.Double:
					{
						value = BitConverter.Int64BitsToDouble(item.GetInt64());
						break;
					}
				case TypeCode.DateTime:
					{
						value = TicksToDateTime(item.GetInt64());
						break;
					}
				case TypeCode.String:
					{
						value = item.GetString();
						break;
					}
				case TypeCode.DBNull:
					{
						// DBNull has no stored payload; only the attribute's presence matters.
						value = DBNull.Value;
						break;
					}
				case TypeCode.Decimal:
				default:
					{
						throw new ArgumentOutOfRangeException(type.ToString());
					}
			}
			return true;
		}

		public bool TryReadContainer(string name, AcTreeNode parent, out AcTreeNode child)
		{
			// Only looks the child up; nothing is sent to the server.
			return parent.TryGetChildByName(name, out child);
		}

		public IEnumerable<string> GetChildrenNames(AcTreeNode node)
		{
			// Nothing runs until the result is enumerated. Each child is disposed right after its
			// name is read and before the name is yielded, so callers receive names only.
			foreach (AcTreeNode child in node.GetChildren())
			{
				string childName = child.Name;
				child.Dispose();
				yield return childName;
			}
		}

		public IEnumerable<string> GetAttributeNames(AcTreeNode node)
		{
			return node.GetAttributeNames();
		}

		/// <summary>
		/// Returns false when no child has that name, and the server is updated only after an
		/// actual removal.
		/// </summary>
		private bool RemoveContainer(string name, AcTreeNode parent)
		{
			bool flag;
			AcTreeNode childByName = null;
			try
			{
				if (parent.TryGetChildByName(name, out childByName))
				{
					parent.RemoveChild(childByName);
					// The parent, not the removed child, is sent to the server, in primitive mode.
					this.UpdateCs(parent, EnumStoreMode.Primitive);
					return true;
				}
				flag = false;
			}
			finally
			{
				// Disposes the looked-up child both on success and when RemoveChild or UpdateCs
				// throws.
				if (childByName != null)
				{
					childByName.Dispose();
				}
			}
			return flag;
		}

		protected void UpdateCs(AcTreeNode node, EnumStoreMode mode)
		{
			if (this.configServer != null)
			{
				node.WriteToCs(this.configServer, mode);
			}
		}

		public string GetNodeType(AcTreeNode node)
		{
			return node.GetNodeType();
		}
	}
}
