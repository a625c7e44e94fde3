/*
 * Declares save metadata, empty generic save/load classes keyed on a data type, and an attribute
 * holding a type list.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;

[DataContract]
public class SaveLoadMetadata
{
	/// <summary>
	/// With EmitDefaultValue false, a zero Version and a null Filename are left out of serialized
	/// output.
	/// </summary>
	[DataMember(EmitDefaultValue = false)]
	public int Version;
	[DataMember(EmitDefaultValue = false)]
	public string Filename;
}

public class XMLSaveLoadGeneric<T, TMetadata> where T : class, new() { }

public class XMLSaveLoad<T> : XMLSaveLoadGeneric<T, SaveLoadMetadata> where T : class, new() { }

public class XMLSaveLoadDependsOn : Attribute
{
	public Type[] Types;

	public XMLSaveLoadDependsOn(params Type[] types)
	{
		Types = types;
	}
}
