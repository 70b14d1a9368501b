/*
 * Relays SendEventReceiveEnable and SendEventReceiveDisable to whatever Actions are assigned, and
 * does nothing when a field is null.
 */
using System;
using UnityEngine;

public class EventReceiverEnableDisable : MonoBehaviour
{
	public void SendEventReceiveEnable()
	{
		if(OnEventReceiveEnable != null)
		{
			OnEventReceiveEnable();
		}
	}

	public void SendEventReceiveDisable()
	{
		if(OnEventReceiveDisable != null)
		{
			OnEventReceiveDisable();
		}
	}

	public Action OnEventReceiveEnable;
	public Action OnEventReceiveDisable;
}
