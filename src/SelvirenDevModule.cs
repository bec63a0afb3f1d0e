/*
 * Turns on module logging in ServerModule at registration and logs each opened connection with its
 * server name and user id. It binds F9 and F10 as dev commands. Dispatching TerminateCall makes
 * the module unregister itself from GameSystem. TestChore waits one second, then dispatches
 * SomeMessage and then TerminateCall, logging a numbered line after each step.
 */
using System.Collections;
using Melvezo;
using UnityEngine;
using MT;

public class SelvirenDevModule : Module
{
	[Injection]
	private ToyModule toyModule = null;
	[Injection]
	private ServerModule serverModule = null;

	[Managed]
	private Chore chore = null;

	public override void OnRegistered()
	{
		this.serverModule.UseModuleLog = true;
	}

	public override void Update()
	{
	}

	public override void OnUnregistering()
	{
	}

	//--------------------------------------------------------------
	[DevCommand("Selviren", null)]
	[KeyBind(KeyCode.F9)]
	private IEnumerator KeyF9()
	{
		yield break;
	}

	[DevCommand("Selviren", null)]
	[KeyBind(KeyCode.F10)]
	private void KeyF10()
	{
	}

	public class TerminateCall : MessageBase
	{
	}

	//--------------------------------------------------------------
	[Handler]
	private void Handler(TerminateCall msg)
	{
		// Removes this module from GameSystem in response to a TerminateCall.
		Melvezo.GameSystem.UnregisterModule(this);
	}

	//--------------------------------------------------------------
	[Handler]
	private void Handler(ServerModule.Opened msg)
	{
		Debug.Log("Connection opened: " + this.serverModule.ServerName + " / " + this.serverModule.UserId);
	}

	private void Periodic()
	{
		float v = Random.Range(0.1f, 0.9f);
		Debug.Log("SelvirenDevModule.Periodic(): " + v);
	}

	private IEnumerator LogChore()
	{
		while (true)
		{
			// Logs a random value between 0.1 and 0.9 every second for as long as the chore runs.
			yield return WaitFor.Seconds(1f);
			float v = Random.Range(0.1f, 0.9f);
			Debug.Log("SelvirenDevModule.Periodic(): " + v);
		}
	}

	public class SomeMessage : MessageBase
	{
	}

	private IEnumerator TestChore()
	{
		yield return WaitFor.Seconds(1f);
		Debug.Log("SelvirenDevModule.TestChore(): 1");

		yield return new SomeMessage().Dispatch();
		Debug.Log("SelvirenDevModule.TestChore(): 2");

		// The module handles this message by unregistering itself.
		yield return new TerminateCall().Dispatch();
		Debug.Log("SelvirenDevModule.TestChore(): 3");
	}
}
