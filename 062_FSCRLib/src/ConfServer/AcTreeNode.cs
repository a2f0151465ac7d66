/*
 * Wraps an IACNode so callers can navigate its children and attributes, export the branch as XML,
 * and store it in a config server. Every child lookup or enumeration returns a new wrapper around
 * the same underlying node. Dispose releases the wrapped node only when this wrapper was created
 * as its owner.
 */
using System;

namespace FSCRLib.ConfServer
{
	using System.Collections.Generic;
	using Ellavan.AuditCore;
	using System.Collections;
	using System.Text;

	internal partial class AcTreeNode : IDisposable
	{
		private IACNode m_acNode;
		/// <summary>
		/// The string constructor creates its own node and keeps this true; the two-argument
		/// constructor lets a caller pass false to keep ownership of the node.
		/// </summary>
		private bool m_shouldDispose = true;

		internal AcTreeNode( string name )
		{
			m_acNode = ACNodeFactory.CreateNode( name );
		}

		internal AcTreeNode( IACNode node, bool shouldDispose )
		{
			m_acNode = node;
			m_shouldDispose = shouldDispose;
		}

		public string Name
		{
			get
			{
				return m_acNode.Name;
			}
		}

		public AcTreeNode CreateChild( string name )
		{
			IACNode newNode = null;
			// If AddChild throws, the freshly created node is disposed before the exception is
			// rethrown, so a failed insert does not leak it.
			try
			{
				newNode = ACNodeFactory.CreateNode( name );
				m_acNode.AddChild( newNode );
				return new AcTreeNode( newNode );
			}
			catch ( Exception )
			{
				if ( newNode != null )
				{
					newNode.Dispose();
				}
				throw;
			}
		}

		//
		// Assumes that child exists
		//
		private AcTreeNode GetChildByName( string name )
		{
			// With no child of that name the dictionary lookup fails instead of returning null;
			// TryGetChildByName is the checked form.
			return new AcTreeNode( m_acNode.ChildrenDict[name] );
		}

		public bool TryGetChildByName( string name, out AcTreeNode result )
		{
			result = null;
			IACNode child;
			if ( m_acNode.ChildrenDict.TryGetValue( name, out child ) == false )
			{
				return false;
			}

			result = new AcTreeNode( child );

			return true;
		}

		public IEnumerable<AcTreeNode> GetChildren()
		{
			// Lazy: the dictionary is read only as the caller enumerates, and enumerating again
			// yields fresh wrappers.
			foreach ( IACNode child in this.m_acNode.ChildrenDict.Values )
			{
				yield return new AcTreeNode( child );
			}
		}

		//
		// Return list of attribute names
		//
		public IEnumerable<string> GetAttributeNames()
		{
			foreach ( IACNodeAttribute attribute in m_acNode.AttributesDict.Values )
			{
				yield return attribute.Name;
			}
		}

		public IACNodeAttribute AddAttribute( string name )
		{
			m_acNode.SetEmptyAttribute( name );
			// Returns the attribute object so the caller can fill in its value.
			return this.m_acNode.GetAttribute( name );
		}

		//
		// Assumes that attribute exists
		//
		private string GetAttributeByName( string name )
		{
			return m_acNode.GetAttribute( name ).GetString();
		}

		public bool TryGetAttributeByName( string name, out IACNodeAttribute result )
		{
			// CheckAttribute yields null when the attribute is absent, which becomes the false
			// result.
			result = m_acNode.CheckAttribute( name );
			return result != null;
		}

		public string GetNodeType()
		{
			return m_acNode.GetNodeType();
		}

		public void RemoveChild( AcTreeNode child )
		{
			m_acNode.RemoveChild( child.m_acNode );
		}

		public string BranchToXml()
		{
			// Passwords are left out of the XML, and the serialized bytes are decoded as UTF-8.
			var result = ACNodeFactory.MakeSerializer( NodeSerializationFormat.Xml ).Serialize( m_acNode,
																								NodeSerializationOpts.SkipAllPasswords,
																								true ).GetData();
			return Encoding.UTF8.GetString( result );
		}

		public void WriteToCs( IConfigServer cs, EnumStoreMode storeMode )
		{
			cs.Store( m_acNode, storeMode );
		}

		public void Dispose()
		{
			this.Dispose( true );
			GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool disposing )
		{
			// Only an owned node is disposed; a node borrowed from a caller is left alive.
			if ( disposing && ( m_acNode != null ) && m_shouldDispose )
			{
				m_acNode.Dispose();
			}
		}
	}
}
