// Stand-in for the game engine's script attributes and small enums (UnityEngine).
using System;

namespace UnityEngine
{
	[AttributeUsage( AttributeTargets.Class )]
	public sealed class AddComponentMenu : Attribute
	{
		/// <summary>
		/// The menu name is dropped in this stub, while Unity's attribute keeps it as
		/// componentMenu.
		/// </summary>
		public AddComponentMenu( string _menuName )
		{
		}
	}

	[AttributeUsage( AttributeTargets.Class )]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage( AttributeTargets.Field )]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage( AttributeTargets.Field )]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage( AttributeTargets.Method )]
	public sealed class RPC : Attribute
	{
	}

	[AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;
		public Type m_Type2;

		public RequireComponent( Type _requiredComponent )
		{
			m_Type0 = _requiredComponent;
		}

		public RequireComponent( Type _requiredComponent, Type _requiredComponent2 )
		{
			m_Type0 = _requiredComponent;
			m_Type1 = _requiredComponent2;
		}

		public RequireComponent( Type _requiredComponent, Type _requiredComponent2, Type _requiredComponent3 )
		{
			m_Type0 = _requiredComponent;
			m_Type1 = _requiredComponent2;
			m_Type2 = _requiredComponent3;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public struct LayerMask
	{
		public int value;

		public static implicit operator int( LayerMask _mask )
		{
			return _mask.value;
		}

		public static implicit operator LayerMask( int _value )
		{
			return new LayerMask { value = _value };
		}

		public static int NameToLayer( string _layerName )
		{
			return Array.IndexOf( EngineHost.LayerNames, _layerName );
		}

		public static string LayerToName( int _layer )
		{
			return _layer >= 0 && _layer < EngineHost.LayerNames.Length ? EngineHost.LayerNames[_layer] : "";
		}
	}
}
