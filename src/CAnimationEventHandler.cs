/*
 * Relays animation events, either as a message to _target that needs no receiver or by invoking
 * one of the configured UnityEvents by index.
 */
using UnityEngine;
using UnityEngine.Events;

public class CAnimationEventHandler : MonoBehaviour
{
	[SerializeField]
	private GameObject _target;
  
	[SerializeField]
  	private UnityEvent[] _events;

  	public void SendMessageToTarget(string aMessage) { _target.SendMessage(aMessage, SendMessageOptions.DontRequireReceiver); }

  	/// <summary>
  	/// Indices outside the array are ignored.
  	/// </summary>
  	public void PlayEvent(int aEvent) { if(aEvent >= 0 && aEvent < _events.Length) _events[aEvent].Invoke(); }
}
