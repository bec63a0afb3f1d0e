/*
 * Adds a Live Variant and a True DLCDownload entry to the shared game config.
 */
using Melvezo;
using UnityEngine;


public class DirectiveToConfig {
	public static void Apply() {
		ConfigVariables x = GameSystem.Config;
		x.Add("Variant", "Live");
		x.Add("DLCDownload", "True");
	}

}
