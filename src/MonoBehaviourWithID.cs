/*
 * Base component giving subclasses a serialized IDRecorder field named ID.
 */
using UnityEngine;

public abstract class MonoBehaviourWithID : MonoBehaviour
{
	public IDRecorder ID;
}
