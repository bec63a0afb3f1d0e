/*
 * Turns objects into bytes and back by reflection, and for messages uses a named routine when one
 * exists. Every path goes through WriteBody or ReadBody, which choose in a fixed order: enum,
 * primitive, a matching Serialize or Deserialize routine, generic collection, then the message
 * header and the fields through WriteItem or ReadItem. No names or types are written, so the
 * reader must take exactly the writer's path. Both lookups are cached, so reflection runs once per
 * type and part.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Melvezo;

namespace MT.Protocol {
	/// <summary>
	/// The routines for every type that has none of its own in MTSerializeRoutine.cs, in the same
	/// forms: fields in declaration order (base class first); numbers as themselves, enums as
	/// Int32, DateTime as ToBinary, strings length-checked (null as ""); a class behind a bool flag;
	/// collections as a 7-bit count, class elements flagged. A message leads with FlagValue and
	/// Filter; its request form carries the fields without [Reply], its reply form those with it.
	/// </summary>
	public partial class MTSerializeRoutine {
		enum Part { All, Req, Rep }

		/// <summary>
		/// GetOrAdd may build an entry twice under a race, but both builds give the same array.
		/// </summary>
		static readonly ConcurrentDictionary<(Type, Part), FieldInfo[]> fieldCache = new ConcurrentDictionary<(Type, Part), FieldInfo[]>();
		/// <summary>
		/// Null results are cached too, so a type with no routine is not searched again.
		/// </summary>
		static readonly ConcurrentDictionary<(string, Type), MethodInfo> routineCache = new ConcurrentDictionary<(string, Type), MethodInfo>();

		public static void Serialize<T>( BinaryWriter writer , T target ) {
			WriteBody( writer , typeof( T ) , target , Part.All );
		}

		public static T Deserialize<T>( BinaryReader reader , T target ) {
			return (T)ReadBody( reader , typeof( T ) , Part.All );
		}

		public static void Serialize<T>( BinaryWriter writer , List<T> target ) {
			WriteBody( writer , typeof( List<T> ) , target , Part.All );
		}

		public static List<T> Deserialize<T>( BinaryReader reader , List<T> target ) {
			return (List<T>)ReadBody( reader , typeof( List<T> ) , Part.All );
		}

		public static void SerializeReq( BinaryWriter writer , RequestBase target ) {
			WriteMessage( writer , target , "SerializeReq" , Part.Req );
		}

		public static void SerializeRep( BinaryWriter writer , RequestBase target ) {
			WriteMessage( writer , target , "SerializeRep" , Part.Rep );
		}

		/// <summary>
		/// Reads a new request of target's type; target only names the type.
		/// </summary>
		public static RequestBase DeserializeReq( BinaryReader reader , RequestBase target ) {
			return ReadMessage( reader , target.GetType() , "DeserializeReq" , Part.Req );
		}

		public static RequestBase DeserializeRep( BinaryReader reader , RequestBase target ) {
			return ReadMessage( reader , target.GetType() , "DeserializeRep" , Part.Rep );
		}

		/// <summary>
		/// Copies the reply's flag value and reply fields into the request that was sent.
		/// </summary>
		public static void MergeRequestReply( RequestBase req , RequestBase rep ) {
			// A routine for exactly req's type wins; otherwise the reply fields are copied one by
			// one.
			var routine = FindRoutine( "MergeRequestReply" , req.GetType() );
			if ( routine != null ) {
				routine.Invoke( null , new object[] { req , rep } );
				return;
			}
			req.FlagValue = rep.FlagValue;
			// The fields come from req's type, so rep must be of that type or derived from it for
			// GetValue to succeed.
			foreach ( var field in GetFields( req.GetType() , Part.Rep ) ) {
				field.SetValue( req , field.GetValue( rep ) );
			}
		}

		static void WriteMessage( BinaryWriter writer , RequestBase target , string name , Part part ) {
			// A routine named like the entry point and written for the exact runtime type is
			// preferred. Only when there is none does the reflected body run with the request or
			// reply part.
			var routine = FindRoutine( name , target.GetType() );
			if ( routine != null ) {
				routine.Invoke( null , new object[] { writer , target } );
				return;
			}
			WriteBody( writer , target.GetType() , target , part );
		}

		static RequestBase ReadMessage( BinaryReader reader , Type type , string name , Part part ) {
			var routine = FindRoutine( name , type );
			if ( routine != null ) {
				// The routine gets null as its target, and its return value is the new message.
				return (RequestBase)routine.Invoke( null , new object[] { reader , null } );
			}
			return (RequestBase)ReadBody( reader , type , part );
		}

		/// <summary>
		/// A routine of this class written for exactly this type (not a generic one), or null.
		/// </summary>
		static MethodInfo FindRoutine( string name , Type type ) {
			// The match needs the exact type as the second parameter, so a routine for a base
			// class is not used for a derived one, and the generic entry points here never match.
			return routineCache.GetOrAdd( (name, type) , key => typeof( MTSerializeRoutine )
				.GetMethods( BindingFlags.Public | BindingFlags.Static )
				.FirstOrDefault( m => m.Name == key.Item1 && !m.IsGenericMethodDefinition && m.GetParameters().Length == 2 && m.GetParameters()[1].ParameterType == key.Item2 ) );
		}

		static FieldInfo[] GetFields( Type type , Part part ) {
			return fieldCache.GetOrAdd( (type, part) , key => {
				var chain = new List<Type>();
				// Walks up to, but not including, object, inserting at the front so the base-most
				// class comes first.
				for ( var t = key.Item1; t != null && t != typeof( object ); t = t.BaseType ) {
					chain.Insert( 0 , t );
				}
				// For example, if A declares x and B : A declares y with [Reply], All gives x, y,
				// Req gives x, and Rep gives y.
				return chain.SelectMany( t => t.GetFields( BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly ).OrderBy( f => f.MetadataToken ) )
					.Where( f => key.Item2 == Part.All || f.IsDefined( typeof( ReplyAttribute ) , true ) == ( key.Item2 == Part.Rep ) )
					.ToArray();
			} );
		}

		static bool IsFlagged( Type type ) {
			// Value types and strings are written bare, and any other type gets a presence flag,
			// so only those types can read back as null.
			return !type.IsValueType && type != typeof( string );
		}

		static void WriteItem( BinaryWriter writer , Type type , object value ) {
			if ( IsFlagged( type ) ) {
				writer.Write( value != null );
				if ( value != null ) {
					WriteBody( writer , type , value , Part.All );
				}
			}
			else {
				WriteBody( writer , type , value , Part.All );
			}
		}

		static object ReadItem( BinaryReader reader , Type type ) {
			if ( IsFlagged( type ) && !reader.ReadBoolean() ) {
				return null;
			}
			return ReadBody( reader , type , Part.All );
		}

		static void WriteBody( BinaryWriter writer , Type type , object value , Part part ) {
			if ( type.IsEnum ) {
				// An enum goes out as Int32 whatever its underlying type, and ReadBody turns it
				// back with Enum.ToObject.
				writer.Write( Convert.ToInt32( value ) );
				return;
			}
			switch ( Type.GetTypeCode( type ) ) {
				case TypeCode.Boolean: writer.Write( (bool)value ); return;
				case TypeCode.Byte: writer.Write( (byte)value ); return;
				case TypeCode.Int16: writer.Write( (short)value ); return;
				case TypeCode.Int32: writer.Write( (int)value ); return;
				case TypeCode.Int64: writer.Write( (long)value ); return;
				case TypeCode.Single: writer.Write( (float)value ); return;
				case TypeCode.Double: writer.Write( (double)value ); return;
				// Null becomes "", so a null string reads back as empty.
				case TypeCode.String: writer.WriteLengthCheckedString( (string)value ?? string.Empty ); return;
				case TypeCode.DateTime: writer.Write( (DateTime)value ); return;
			}
			// A Serialize routine is looked up only for whole objects, because for request and
			// reply parts WriteMessage has already checked its own routine.
			var routine = part == Part.All ? FindRoutine( "Serialize" , type ) : null;
			if ( routine != null ) {
				routine.Invoke( null , new object[] { writer , value } );
				return;
			}
			// Any generic enumerable takes this branch, and a type with two generic arguments is
			// treated as holding key/value pairs.
			if ( type.IsGenericType && typeof( IEnumerable ).IsAssignableFrom( type ) ) {
				// A null collection goes out as count 0.
				var args = type.GetGenericArguments();
				var items = value as IEnumerable ?? new object[0];
				// For example, a List<string> of "a" and null writes count 2, then "a" and "",
				// since strings carry no null flag.
				writer.Write7BitEncodedInt( items.Cast<object>().Count() );
				foreach ( var item in items ) {
					// Pairs are read through their Key and Value properties, key first, which
					// matches the order in which ReadBody passes them to Add.
					if ( args.Length == 2 ) {
						var pair = item.GetType();
						WriteItem( writer , args[0] , pair.GetProperty( "Key" ).GetValue( item ) );
						WriteItem( writer , args[1] , pair.GetProperty( "Value" ).GetValue( item ) );
					}
					else {
						WriteItem( writer , args[0] , item );
					}
				}
				return;
			}
			if ( value is MessageCore message ) {
				// The header comes before any field: FlagValue as Int32, then whether Filter is a
				// string, then the string itself.
				writer.Write( (int)message.FlagValue );
				writer.Write( message.Filter is string );
				if ( message.Filter is string ) {
					writer.Write( message.Filter as string );
				}
			}
			foreach ( var field in GetFields( type , part ) ) {
				WriteItem( writer , field.FieldType , field.GetValue( value ) );
			}
		}

		static object ReadBody( BinaryReader reader , Type type , Part part ) {
			if ( type.IsEnum ) {
				return Enum.ToObject( type , reader.ReadInt32() );
			}
			switch ( Type.GetTypeCode( type ) ) {
				case TypeCode.Boolean: return reader.ReadBoolean();
				case TypeCode.Byte: return reader.ReadByte();
				case TypeCode.Int16: return reader.ReadInt16();
				case TypeCode.Int32: return reader.ReadInt32();
				case TypeCode.Int64: return reader.ReadInt64();
				case TypeCode.Single: return reader.ReadSingle();
				case TypeCode.Double: return reader.ReadDouble();
				case TypeCode.String: return reader.ReadLengthCheckedString();
				case TypeCode.DateTime: return reader.ReadDateTime();
			}
			// As in WriteBody, a named routine counts only for whole objects, and it gets null as
			// its target.
			var routine = part == Part.All ? FindRoutine( "Deserialize" , type ) : null;
			if ( routine != null ) {
				return routine.Invoke( null , new object[] { reader , null } );
			}
			// The instance is created before the branches, so the type needs a public
			// parameterless constructor.
			var target = Activator.CreateInstance( type );
			if ( type.IsGenericType && target is IEnumerable ) {
				var args = type.GetGenericArguments();
				int count = reader.Read7BitEncodedInt();
				// Every element takes at least one byte, so a count beyond what is left is refused.
				if ( reader.GetLengthLeft() < count ) {
					reader.ThrowEndOfStream();
				}
				// Add is found by the generic argument types: Add(T) for a list and Add(key,
				// value) for a dictionary. Select reads the arguments in order, so the key comes
				// before the value, as written.
				var add = type.GetMethod( "Add" , args );
				for ( int i = 0; i < count; ++i ) {
					add.Invoke( target , args.Select( a => ReadItem( reader , a ) ).ToArray() );
				}
				return target;
			}
			if ( target is MessageCore message ) {
				message.FlagValue = (MessageCore.Flag)reader.ReadInt32();
				if ( reader.ReadBoolean() ) {
					message.Filter = reader.ReadString();
				}
			}
			foreach ( var field in GetFields( type , part ) ) {
				// Each field is read through ReadItem, so a false flag sets a class-typed field to
				// null.
				field.SetValue( target , ReadItem( reader , field.FieldType ) );
			}
			return target;
		}
	}
}
