/*
 * Defines the module group layers once. SUF.Service sits on SUF.System, and MT.Service, MT.Loaded
 * and MT.GamePlay stack on top of it in turn. The Loading, Title, Town and Stage groups hang off
 * those layers and share one exclusive tag.
 */
using Melvezo;

public class MTModuleGroup
{
  public const string GAME_MODE_GROUP = "MT.GameModeGroup";

  public static ModuleGroup SUFService;
  public static ModuleGroup Service;
  public static ModuleGroup Loaded;
  public static ModuleGroup GamePlay;
  public static ModuleGroup Loading;
  public static ModuleGroup Title;
  public static ModuleGroup Town;
  public static ModuleGroup Stage;

  public static void Initialize()
  {
    // Once the groups are defined, repeat calls return early and the statics keep their first
    // values.
    if (ModuleGroup.IsDefined("SUF.Service"))
      return;

    SUFService = ModuleGroup.Define("SUF.Service").TopOf("SUF.System");
    Service = ModuleGroup.Define("MT.Service").TopOf(SUFService);
    Loaded = ModuleGroup.Define("MT.Loaded").TopOf(Service);
    GamePlay = ModuleGroup.Define("MT.GamePlay").TopOf(Loaded);

    // All four game-mode groups carry GAME_MODE_GROUP as an exclusive tag.
    Loading = ModuleGroup.Define("Loading").TopOf(Service).HasExclusiveTag(GAME_MODE_GROUP);
    Title = ModuleGroup.Define("Title").TopOf(Loaded).HasExclusiveTag(GAME_MODE_GROUP);

    Town = ModuleGroup.Define("Town").TopOf(GamePlay).HasExclusiveTag(GAME_MODE_GROUP);
    Stage = ModuleGroup.Define("Stage").TopOf(GamePlay).HasExclusiveTag(GAME_MODE_GROUP);
  }
}
