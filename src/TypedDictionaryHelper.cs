/*
 * Looks up a key and returns the value only when it exists and has the requested reference type,
 * otherwise null and false.
 */
using System.Collections.Generic;
using System.Collections;

public static class TypedDictionaryHelper 
{
	public static bool TryGetReferenceValue<V>( this IDictionary<string, System.Object> dict, string key , out V value ) where V : class
	{
		object o = null;
		
		if ( dict.TryGetValue (key, out o) && o is V)
		{
			value = o as V;
			return true;		
		}
		
		value = null;
		return false;			
	} 	
}
