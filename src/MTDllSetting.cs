/*
 * Sets up runtime script compilation rooted at "MT/RuntimeScripts", and its constructor adds all
 * domain assemblies as references.
 */
using Melvezo;

using UnityEngine;
using UnityEngine.Rendering;

using UnityPlatform = Melvezo.UnityPlatform;

public class MTDllSetting : RuntimeScriptDllSetting
{
  public MTDllSetting() : base("MT/RuntimeScripts")
  {
    PrepareReferences();
  }

  private void PrepareReferences()
  {
    AddAllDomainReferences();
  }
}
