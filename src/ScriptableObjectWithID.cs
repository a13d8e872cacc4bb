/*
 * Base ScriptableObject giving subclasses a serialized IDRecorder field named ID.
 */
using UnityEngine;

public abstract class ScriptableObjectWithID : ScriptableObject
{
	public IDRecorder ID;
}
