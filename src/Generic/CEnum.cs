/*
 * Flag-style operations on enum values of type T, done on their int values.
 */
using System;

namespace Alnovo.Generic
{
    public class CEnum<T>
    {
        public bool Contains( T t, T t2 )
        {
            int i = this.ToValue( t );
            int i2 = this.ToValue( t2 );
            // True when every bit of t2 is set in t; a t2 of 0 is always contained.
            bool b = ( i & i2 ) == i2;
            return b;
        }
        public T Include( T t, T t2 )
        {
            if( !this.Contains( t, t2 ) )
            {
                int i = this.ToValue( t );
                int i2 = this.ToValue( t2 );
                T e = ( T )Enum.ToObject( t.GetType(), i | i2 );
                return e;
            }
            return t;
        }
        public T Exclude( T t, T t2 )
        {
            if( this.Contains( t, t2 ) )
            {
                int i = this.ToValue( t );
                int i2 = this.ToValue( t2 );
                // Subtracting only after Contains holds clears exactly t2's bits: 5 minus 4 gives
                // 1.
                T e = ( T )Enum.ToObject( t.GetType(), i - i2 );
                return e;
            }
            return t;
        }
        public int ToValue( T t )
        {
            Type type = t.GetType();
            // Unboxing to int works only for enums whose underlying type is int; others throw
            // InvalidCastException.
            int i = ( int )Enum.ToObject( type, t );
            return i;
        }
    }
}
