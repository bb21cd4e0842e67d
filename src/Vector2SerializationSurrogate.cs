/*
 * Lets .NET runtime serialization store a UnityEngine.Vector2 as two named floats, x and y, once
 * registered with a surrogate selector.
 */
using UnityEngine;

public class Vector2SerializationSurrogate : System.Runtime.Serialization.ISerializationSurrogate {

	// Method called to serialize a Vector2 object
	public void GetObjectData(System.Object obj,
		System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	{
		Vector2 v2 = (Vector2) obj;
		info.AddValue("x", v2.x);
		info.AddValue("y", v2.y);
	}

	// Method called to deserialize a Vector2 object
	public System.Object SetObjectData(System.Object obj,
		System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context,
		System.Runtime.Serialization.ISurrogateSelector selector)
	{
		// Vector2 is a struct, so the cast yields a copy; the filled copy is boxed again and
		// returned as the result.
		Vector2 v2 = (Vector2)obj;
		v2.x = (float)info.GetValue("x", typeof(float));
		v2.y = (float)info.GetValue("y", typeof(float));
		obj = v2;
		return obj;
	}
}
