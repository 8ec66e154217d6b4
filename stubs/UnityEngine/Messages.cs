// Stand-in for the game engine's message dispatch (not part of the engine's API): finds a
// script's methods by name (private ones too, in base classes as well), calls them with no
// argument or one, and logs an exception thrown inside as the engine does, then carries on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags c_flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		static MethodInfo[] Find( Type _type, string _name )
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>( _type, _name );
			MethodInfo[] found;
			if ( !s_cache.TryGetValue( key, out found ) )
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for ( Type t = _type; t != null && t != typeof( MonoBehaviour ) && t != typeof( Object ); t = t.BaseType )
				{
					foreach ( MethodInfo m in t.GetMethods( c_flags ) )
					{
						if ( m.Name == _name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition )
						{
							list.Add( m );
						}
					}
					if ( list.Count > 0 )
					{
						break;
					}
				}
				found = list.ToArray();
				s_cache[key] = found;
			}
			return found;
		}

		static MethodInfo Choose( MethodInfo[] _methods, object _value, bool _hasValue )
		{
			MethodInfo noArgs = null;
			foreach ( MethodInfo m in _methods )
			{
				ParameterInfo[] ps = m.GetParameters();
				if ( ps.Length == 0 )
				{
					noArgs = m;
				}
				else if ( _hasValue && ( _value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType( _value ) ) )
				{
					return m;
				}
			}
			if ( noArgs != null )
			{
				return noArgs;
			}
			foreach ( MethodInfo m in _methods )
			{
				ParameterInfo[] ps = m.GetParameters();
				if ( ps.Length == 1 && _value == null )
				{
					return m;
				}
			}
			return null;
		}

		internal static object Call( object _target, MethodInfo _method, object _value )
		{
			try
			{
				ParameterInfo[] ps = _method.GetParameters();
				object[] args = null;
				if ( ps.Length == 1 )
				{
					object arg = _value;
					if ( arg == null && ps[0].ParameterType.IsValueType )
					{
						arg = Activator.CreateInstance( ps[0].ParameterType );
					}
					args = new object[] { arg };
				}
				return _method.Invoke( _target, args );
			}
			catch ( TargetInvocationException e )
			{
				LogException( e.InnerException ?? e );
				return null;
			}
		}

		internal static void LogException( Exception _e )
		{
			string[] stack = ( _e.StackTrace ?? "" ).Split( '\n' );
			string where = stack.Length > 0 ? stack[0].Trim() : "";
			Debug.LogError( _e.GetType().Name + ": " + _e.Message + ( where.Length > 0 ? " (" + where + ")" : "" ) );
			// With EngineHost.ThrowOnException set, the exception is rethrown with its own stack
			// trace, so the code that sent the message stops too; Unity only logs it and carries
			// on.
			if ( EngineHost.ThrowOnException )
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture( _e ).Throw();
			}
		}

		// Sends a message to every script on the object; true if one had the method.
		internal static bool Send( GameObject _go, string _name, object _value )
		{
			bool received = false;
			foreach ( Component c in _go.m_components.ToArray() )
			{
				if ( c is MonoBehaviour && !c.m_destroyed )
				{
					received |= Send( (MonoBehaviour)c, _name, _value, true );
				}
			}
			return received;
		}

		internal static bool Send( MonoBehaviour _mb, string _name )
		{
			return Send( _mb, _name, null, false );
		}

		static bool Send( MonoBehaviour _mb, string _name, object _value, bool _hasValue )
		{
			MethodInfo m = Choose( Find( _mb.GetType(), _name ), _value, _hasValue );
			if ( m == null )
			{
				return false;
			}
			object result = Call( _mb, m, _value );
			IEnumerator routine = result as IEnumerator;
			if ( routine != null )
			{
				_mb.StartCoroutine( routine );
			}
			return true;
		}

		internal static bool Has( Object _target, string _name )
		{
			return Find( _target.GetType(), _name ).Length > 0;
		}

		internal static void CallLifeCycle( Object _target, string _name )
		{
			MethodInfo m = Choose( Find( _target.GetType(), _name ), null, false );
			if ( m != null )
			{
				Call( _target, m, null );
			}
		}

		// Start may be a coroutine.
		internal static void CallStart( MonoBehaviour _mb )
		{
			MethodInfo m = Choose( Find( _mb.GetType(), "Start" ), null, false );
			if ( m != null )
			{
				IEnumerator routine = Call( _mb, m, null ) as IEnumerator;
				if ( routine != null && !_mb.m_destroyed )
				{
					_mb.StartCoroutine( routine );
				}
			}
		}

		internal static IEnumerator InvokeForEnumerator( MonoBehaviour _mb, string _name, object _value )
		{
			MethodInfo m = Choose( Find( _mb.GetType(), _name ), _value, _value != null );
			return m == null ? null : Call( _mb, m, _value ) as IEnumerator;
		}
	}
}
