/*
 * Lets .NET runtime serialization store a UnityEngine.Vector3 as three named floats, x, y and z,
 * once registered with a surrogate selector.
 */
using UnityEngine;

public class Vector3SerializationSurrogate : System.Runtime.Serialization.ISerializationSurrogate {

	// Method called to serialize a Vector3 object
	public void GetObjectData(System.Object obj,
		System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
	{
		Vector3 v3 = (Vector3)obj;
		info.AddValue("x", v3.x);
		info.AddValue("y", v3.y);
		info.AddValue("z", v3.z);
	}

	// Method called to deserialize a Vector3 object
	public System.Object SetObjectData(System.Object obj,
		System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context,
		System.Runtime.Serialization.ISurrogateSelector selector)
	{
		// The cast unboxes a copy of the struct, so the values take effect only through the
		// returned object, which is the reboxed copy.
		Vector3 v3 = (Vector3)obj;
		v3.x = (float)info.GetValue("x", typeof(float));
		v3.y = (float)info.GetValue("y", typeof(float));
		v3.z = (float)info.GetValue("z", typeof(float));
		obj = v3;
		return obj;
	}
}
