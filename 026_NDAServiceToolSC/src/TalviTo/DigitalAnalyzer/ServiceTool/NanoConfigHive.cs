/*
 * Loads the value properties found under one sub-key into a sorted list of key items, tags each
 * item with a key type, and pushes edited values back. Read fetches the properties through
 * NanoConfigNavigator, classifies each one with NanoConfigKeyCaster, and stores its value as a
 * string keyed by its serialized name. Write sends ValueNew for each dirty item to its property.
 * Rollback undoes dirty items, while Clean only clears flags. The parameterless Read needs an
 * earlier Read(propInfo) to have stored the property info, or it throws.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using TalviTo.IO;

namespace TalviTo.DigitalAnalyzer.ServiceTool
{

	public class NanoConfigKeyCaster
	{
		private SortedList<Constants.NanoConfigKeyTypes, string[]> m_TypeNames;


		public NanoConfigKeyCaster()
		{
			m_TypeNames = new SortedList<Constants.NanoConfigKeyTypes, string[]>();
			// Each key type maps to the names of its tag enum, and Cast checks the types in
			// SortedList key order, so the first matching type wins.
			m_TypeNames.Add( Constants.NanoConfigKeyTypes.File , Enum.GetNames( typeof(Constants.NanoConfigKeyFileTags) )   );
			m_TypeNames.Add( Constants.NanoConfigKeyTypes.Folder , Enum.GetNames( typeof(Constants.NanoConfigKeyFolderTags) )   );
			m_TypeNames.Add( Constants.NanoConfigKeyTypes.String , Enum.GetNames( typeof(Constants.NanoConfigKeyStringTags) )   );
		}

		public bool Cast( NanoConfigKeyItem item )
		{
			// Only string-typed properties can become File, Folder or String. Every other item,
			// and any string matching no tag, becomes Number, so Cast always returns true.
			if ( item.PropInfo.SerializeAsType == typeof( string ) )
			{
				foreach( Constants.NanoConfigKeyTypes keyType in m_TypeNames.Keys )
				{
					string[] names = m_TypeNames[keyType];

					if ( IsContained( item.Name, names ) )
					{
						item.Type = keyType ;
						return true;
					}
				}
			}

			item.Type = Constants.NanoConfigKeyTypes.Number ;
			return true;
		}

		private bool IsContained( string name, string[] names )
		{
			foreach( string s in names )
			{
				// A prefix match that is case-sensitive: a tag "Log" matches "LogPath" but not
				// "OldLog".
				if ( name.IndexOf(s) == 0)
				{
					return true;
				}
			}

			return false;
		}
	}

	public class NanoConfigHive
	{
		private bool				m_Update ;
		private string				m_SubKey;
		private string				m_Error;
		private SortedList<string, NanoConfigKeyItem>	m_Members;

		private ConfigPropertyInfo	m_PropertyInfo;


		public NanoConfigHive(string subKey)
		{
			m_SubKey = subKey;
			m_Update = false;
			m_Members = new SortedList< string, NanoConfigKeyItem >() ;
		}


		public string SubKey
		{
			get { return m_SubKey ; }
		}

		public string Error
		{
			get { return m_Error ; }
		}

		public bool Dirty
		{
			get { return m_Update  ; }
			set { m_Update = value ; }
		}

		public SortedList< string, NanoConfigKeyItem > Members
		{
			get { return m_Members ; }
			set { m_Members = value ; }
		}


		// find a matching item
		public NanoConfigKeyItem FindItemByKey( string sKey )
		{
			// A linear scan rather than the indexer, so an unknown key returns null instead of
			// throwing.
			foreach( string key in m_Members.Keys )
			{
				if ( key == sKey )
				{
					return m_Members[key] ;
				}
			}

			return null;
		}


		public bool Read()
		{
			if ( null == m_PropertyInfo )
			{
				throw new NullReferenceException( "Property Info Object Is Null" );
			}

			return Read( m_PropertyInfo );
		}

		public bool Read( ConfigPropertyInfo propInfo )
		{
			// Clearing first lets Read run again without Add throwing on names already stored.
			m_Members.Clear();
			m_PropertyInfo = propInfo;

			NanoConfigKeyCaster caster = new NanoConfigKeyCaster();
			ConfigProperties pc =  NanoConfigNavigator.GetProperties( propInfo.Value, propInfo.IsUserHidden, m_SubKey  );

			foreach( ConfigPropertyInfo info in pc.ValueProperties() )
			{
				NanoConfigKeyItem iteminfo = new NanoConfigKeyItem( info.SerializeAsName ) ;
				iteminfo.PropInfo = info;
				caster.Cast( iteminfo ) ;

				// A null property value is stored as an empty string.
				if ( null != info.Value ) 
					iteminfo.Value = info.Value.ToString() ;
				else
					iteminfo.Value = string.Empty;

				m_Members.Add( info.SerializeAsName , iteminfo );
			}

			return true;
		}


		public bool Write()
		{
			foreach (NanoConfigKeyItem temp in m_Members.Values )
			{
				if ( temp.Dirty )
				{
					// Write leaves both the item Dirty flags and the hive flag set; call Clean
					// afterwards to reset them.
					temp.PropInfo.UpdatePropertyValue( temp.ValueNew );
				}
			}

			return true;
		}


		public bool Rollback()
		{
			foreach (NanoConfigKeyItem temp in m_Members.Values )
			{
				if ( temp.Dirty )
				{
					temp.Rollback();	
				}
			}
			m_Update = false;
			return true;
		}


		public void Clean()
		{
			foreach (NanoConfigKeyItem temp in m_Members.Values )
			{
				temp.Dirty = false;
			}
			m_Update = false;
		}
	}
}
