using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// 
/// A set of static functions used to help with "linking" scene objects together. Some objects may not be able to directly
/// link to another component, and so the link must be serialized; this is the point of this directory.
/// 
/// For instances where you can directly assign a component value in the inspector, you should do so rather than
/// use this system. This is designed for linking objects that can not be directly linked; such as a class that would
/// create an infinite loop of serialization - but could be resolved during Awake/Start.
/// 
/// </summary>
public static class ReferenceManager
{
	/// <summary>
	/// Identifies one component on a GameObject by type name and by its position among components
	/// of that type. An empty name means the GameObject itself.
	/// </summary>
	[Serializable]
	public class ComponentRef
	{
		public string componentName;    // See: http://stackoverflow.com/questions/17389355/get-class-object-from-string
		public int componentIndex;      // For when multiple components of the same type exist on the gameObject

		public ComponentRef( string componentName, int componentIndex )
		{
			this.componentName = componentName;
			this.componentIndex = componentIndex;
		}

		public UnityEngine.Object Find( GameObject gameObj )
		{
			try
			{
				if ( String.IsNullOrEmpty( componentName ) ) return gameObj;

				Type componentType = GetComponentType();
				if ( componentType != null )
				{
					Component[] components = gameObj.GetComponents( componentType );
					// The index follows GetComponents order, the same order GetComponentIndex
					// counts in.
					if ( componentIndex >= 0 && componentIndex < components.Length )
					{
						return components[ componentIndex ];
					}
					else
					{
						Debug.LogError( "ComponentRef: Index out of error (" + componentIndex + " >= " + components.Length );
						return null;
					}
				}
				else
				{
					Debug.LogError( "ComponentRef: Failed to find type with name: " + componentName );
					return null;
				}
			}
			finally
			{
			}
		}

		private Type GetComponentType()
		{
			try
			{
				// Type.GetType resolves a plain name only in the calling assembly or mscorlib.
				// Other types need an assembly-qualified name, and an unresolved name gives null.
				return Type.GetType( componentName );
			}
			finally
			{
			}
		}
	}

	[Serializable]
	public class Link
	{
		public Component sourceComponent;
		public string linkFieldPath;                    // Path to the field with the link (see: SetComponentField)

		public string targetGroup;
		public string targetPath;
		public ComponentRef targetComponent;

		/// <summary>
		/// Does nothing, and logs nothing, if the source is unset or the group or path cannot be
		/// found. Only a missing field gets logged.
		/// </summary>
		public void AttachLink( bool onlyIfNull )
		{
			if ( sourceComponent != null )
			{
				SceneGroup group;
				if ( SceneGroup.TryFindGroup( targetGroup, out group ) )
				{
					GameObject gameObj;
					if ( group.TryFindObject( targetPath, out gameObj ) )
					{
						if ( gameObj != null )
						{
							UnityEngine.Object linkValue = targetComponent.Find( gameObj );
							SetLinkValue( sourceComponent, linkValue, onlyIfNull );
						}
					}
				}
			}
		}

		private void SetLinkValue( Component sourceComponent, UnityEngine.Object linkValue, bool onlyIfNull )
		{
			if ( !SetComponentField( sourceComponent, linkFieldPath, linkValue, onlyIfNull ) )
			{
				Debug.LogError( "Failed to find field: " + linkFieldPath, sourceComponent );
			}
		}
		
		// Sets a field based on its path, not the type of the field's value
		//  i.e.
		//      [ password1, password2, password3 ] = password3
		//          where Array.Element[ 2 ] represents password3
		//
		//      class Device
		//      {
		//        List<Password> passwordsRequired....
		//      }
		//
		//      class View : BaseView
		//      {
		//        Device device....
		//      }
		//      class BaseView : MonoBehaviour
		//      {
		//      }
		private bool SetComponentField( object obj, string fieldPath, UnityEngine.Object fieldValue, bool onlyIfNull )
		{
			// Each dot-separated segment names a public field that is read in turn, and "Array"
			// hands the next segment to SetComponentArrayField. For example,
			// "passwords.Array.data[2]" reads passwords and then sets element 2 of it.
			if ( obj == null ) return false;

			int fieldIndex = fieldPath.IndexOf( '.' );
			if ( fieldIndex >= 0 )
			{
				Type type = obj.GetType();

				string fieldName = fieldPath.Substring( 0, fieldIndex );
				fieldPath = fieldPath.Substring( fieldIndex + 1 );

				if ( fieldName != "Array" )
				{
					FieldInfo info = type.GetField( fieldName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public );
					if ( info != null )
					{
						object val = info.GetValue( obj );

						return SetComponentField( val, fieldPath, fieldValue, onlyIfNull );
					}
					else
					{
						return false;
					}
				}
				else
				{
					return SetComponentArrayField( obj, fieldPath, fieldValue, onlyIfNull );
				}
			}
			else
			{
				Type type = obj.GetType();
				FieldInfo info = type.GetField( fieldPath, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public );
				if ( info != null )
				{
					// Only set the field value if it was originally set to null (i.e. we don't want to override manual connections).
					if ( onlyIfNull == false || IsObjectNull( info.GetValue( obj ) ) )
					{
						info.SetValue( obj, fieldValue );
					}
					// Returns true whenever the field exists, even if onlyIfNull left the field
					// unchanged.
					return true;
				}
				else
				{
					// Walks base types up to System.Object, without checking System.Object itself.
					for ( Type baseType = type.BaseType; baseType != null && baseType != typeof( System.Object ); baseType = baseType.BaseType )
					{
						FieldInfo baseInfo = baseType.GetField( fieldPath, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public );
						if ( baseInfo != null )
						{
							// Only set the field value if it was originally set to null (i.e. we don't want to override manual connections).
							if ( onlyIfNull == false || IsObjectNull( baseInfo.GetValue( obj ) ) )
							{
								baseInfo.SetValue( obj, fieldValue );
							}
							return true;
						}
					}

					Debug.LogWarning( "Failed to set field: " + fieldPath + " of object with type:  " + type.ToString() );
					return false;
				}
			}
		}

		private bool SetComponentArrayField( object obj, string fieldPath, UnityEngine.Object fieldValue, bool onlyIfNull )
		{
			int fieldIndex = fieldPath.IndexOf( '.' );

			string fieldArrayPath;
			if ( fieldIndex >= 0 )
			{
				fieldArrayPath = fieldPath.Substring( 0, fieldIndex );
				fieldPath = fieldPath.Substring( fieldIndex + 1 );
			}
			else
			{
				fieldArrayPath = fieldPath;
				fieldPath = string.Empty;
			}

			int arrayIndexIndex = fieldArrayPath.IndexOf( '[' );
			int arrayEndIndex = arrayIndexIndex < 0 ? -1 : fieldArrayPath.IndexOf( ']', arrayIndexIndex + 1 );

			if ( arrayIndexIndex >= 0 && arrayEndIndex >= 0 )
			{
				// Only the text between the brackets matters, so "data[2]" and "x[2]" both give 2.
				// A segment without brackets or a number returns false.
				fieldArrayPath = fieldArrayPath.Substring( arrayIndexIndex + 1, arrayEndIndex - arrayIndexIndex - 1 );
				int arrayIndex;
				if ( Int32.TryParse( fieldArrayPath, out arrayIndex ) )
				{
					if ( obj is IList )
					{
						IList array = (IList)obj;

						// More path remains, so descend into the element instead of replacing it.
						if ( fieldIndex >= 0 )
						{
							object value = array[ arrayIndex ];
							return SetComponentField( value, fieldPath, fieldValue, onlyIfNull );
						}
						else
						{
							if ( onlyIfNull == false || IsObjectNull( array[ arrayIndex ] ) )
							{
								array[ arrayIndex ] = fieldValue;
							}
							return true;
						}
					}
					else
					{
						object[] array = (object[])obj;

						if ( fieldIndex >= 0 )
						{
							object value = array[ arrayIndex ];
							return SetComponentField( value, fieldPath, fieldValue, onlyIfNull );
						}
						else
						{
							if ( onlyIfNull == false || IsObjectNull( array[ arrayIndex ] ) )
							{
								array[ arrayIndex ] = fieldValue;
							}
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Unity's overloaded == treats a destroyed object as null. The cast is needed because ==
		/// on object compares references only.
		/// </summary>
		private bool IsObjectNull( object obj )
		{
			if ( obj == null ) return true;

			if ( obj is UnityEngine.Object )
			{
				return ( obj as UnityEngine.Object ) == null;
			}

			return false;
		}
	}

	private static List<Transform> CollectAllTransforms( string groupName, GameObject[] gameObjects )
	{
		List<Transform> ourTransforms = new List<Transform>();
		for ( int i = 0; i < gameObjects.Length; ++i )
		{
			CollectAllTransforms( groupName, gameObjects[ i ].transform, ourTransforms );
		}

		return ourTransforms;
	}

	/// <summary>
	/// Depth-first. A transform with a SplitGroupTemp of another group is skipped along with all
	/// its children, and one without the component follows its parent.
	/// </summary>
	private static void CollectAllTransforms( string groupName, Transform transform, List<Transform> ourTransforms )
	{
		// Check if this transform is a group!
		SplitGroupTemp group = transform.GetComponent<SplitGroupTemp>();
		if ( group != null && group.groupName != groupName ) return;

		ourTransforms.Add( transform );

		int childCount = transform.childCount;
		for ( int i = 0; i < childCount; ++i )
		{
			CollectAllTransforms( groupName, transform.GetChild( i ), ourTransforms );
		}
	}
	
	/// <summary>
	/// Position among the gameObject's components of the same type, matching
	/// ComponentRef.componentIndex. It is -1 if the component is not found.
	/// </summary>
	private static int GetComponentIndex( Component component )
	{
		Type type = component.GetType();
		Component[] components = component.gameObject.GetComponents( type );
		for ( int i = 0; i < components.Length; ++i )
		{
			if ( components[ i ] == component )
				return i;
		}

		return -1;
	}

	private static string GetGroupPath( UnityEngine.Object obj, out string groupName )
	{
		if ( obj is Transform )
		{
			return GetGroupPath( obj as Transform, out groupName );
		}
		else if ( obj is Component )
		{
			return GetGroupPath( obj as Component, out groupName );
		}
		else if ( obj is GameObject )
		{
			return GetGroupPath( obj as GameObject, out groupName );
		}
		else
		{
			groupName = null;
			return null;
		}
	}

	private static string GetGroupPath( GameObject gameObj, out string groupName )
	{
		return GetGroupPath( gameObj.transform, out groupName );
	}

	private static string GetGroupPath( Component component, out string groupName )
	{
		return GetGroupPath( component.transform, out groupName );
	}

	/// <summary>
	/// Climbs to the nearest SplitGroupTemp. For example, group root "Room" with descendants
	/// "Door/Handle" gives "Room/Door/Handle". Path and group are both null when no ancestor has
	/// one.
	/// </summary>
	private static string GetGroupPath( Transform transform, out string groupName )
	{
		SplitGroupTemp group = transform.GetComponent<SplitGroupTemp>();
		if ( group == null )
		{
			if ( transform.parent != null )
			{
				string groupPath = GetGroupPath( transform.parent, out groupName );
				if ( groupPath != null )
				{
					return groupPath + '/' + transform.name;
				}
				else
				{
					groupName = null;
					return null;
				}
			}
			else
			{
				groupName = null;
				return null;
			}
		}
		else
		{
			groupName = group.groupName;
			return transform.name;
		}
	}

	public static void AttachReferences( Link[] links, bool onlyIfNull )
	{
		for ( int i = 0; i < links.Length; ++i )
		{
			links[ i ].AttachLink( onlyIfNull );
		}
	}

	/// <summary>
	/// Only links whose targetGroup equals groupName exactly, by ordinal string equality, get
	/// attached.
	/// </summary>
	public static void AttachReferences( string groupName, Link[] links, bool onlyIfNull )
	{
		for ( int i = 0; i < links.Length; ++i )
		{
			if ( links[ i ].targetGroup == groupName )
			{
				links[ i ].AttachLink( onlyIfNull );
			}
		}
	}
}
