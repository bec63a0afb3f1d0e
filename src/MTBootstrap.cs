/*
 * Builds the game at start-up by overriding the Bootstrap phase hooks. The environment phase loads
 * config variables first and then configures logging, runtime scripts, debug tools, tween capacity
 * and frame rate, ending with a package integrity check. The module phase defines the module group
 * layers and fills the SUF service group and the MT service group. Config flags such as DebugMenu
 * and PersonalDev decide which optional modules get registered.
 */
using System;
using System.IO;
using Melvezo;
using MT;

using UnityEngine;

using UnityPlatform = Melvezo.UnityPlatform;
using Model = MT.Model;
using Common = MT.Common;

public class MTBootstrap : Bootstrap
{
  public MTBootstrap() { }

  public override void BeginHook()
  {
  }

  public override void EndHook()
  {
  }

  #region Targeting SUF
  public override void InitializeSystem()
  {
    Platform.Initialize();
    GameSystem.Initialize();
  }

  public override void InitializeEnvironment()
  {
    // Must come first, because every Configure step after it reads values from GameSystem.Config.
    LoadConfigVariables();

    ConfigureLogger();
    ConfigureRuntimeScript();
    ConfigureDebugEnvironment();
    ConfigureLibraries();
    Configure60Fps();

    // Runs last, after logging is set up, so its result or failure is recorded. A failed check
    // throws and aborts the environment phase.
    CheckIntegrity();
  }

  public override void InitializeWatcher()
  {
    // Dev variables are only registered and filled from config when UseDevVariable is on.
    if (GameSystem.IsConfigOn("UseDevVariable"))
    {
      GameSystem.Watcher.RegisterDevVariableGroups();
      GameSystem.Config.ApplyToDevVariable();
    }
  }

  public override void InitializeModule()
  {
    // The SUFService and Service statics are null until this call defines the groups, so it has to
    // come before any Add below.
    MTModuleGroup.Initialize();

    ConfigureSUFServiceModules();

    ConfigureMTServiceModules();
  }

  private void ConfigureSUFServiceModules()
  {
    // Registers the function keys F1 through F12 plus Escape for the input module. The module is
    // added with Early priority.
    var input = new Melvezo.InputModule();
    input.RegisterKey(KeyCode.F1);
    input.RegisterKey(KeyCode.F2);
    input.RegisterKey(KeyCode.F3);
    input.RegisterKey(KeyCode.F4);
    input.RegisterKey(KeyCode.F5);
    input.RegisterKey(KeyCode.F6);
    input.RegisterKey(KeyCode.F7);
    input.RegisterKey(KeyCode.F8);
    input.RegisterKey(KeyCode.F9);
    input.RegisterKey(KeyCode.F10);
    input.RegisterKey(KeyCode.F11);
    input.RegisterKey(KeyCode.F12);
    input.RegisterKey(KeyCode.Escape);
    MTModuleGroup.SUFService.Add(input, ModulePriority.Early);

    MTModuleGroup.SUFService.Add(new Melvezo.FileLoadModule(), ModulePriority.Default);
    MTModuleGroup.SUFService.Add(new SceneLoadModule(), ModulePriority.Default);
    MTModuleGroup.SUFService.Add(new FpsModule(), ModulePriority.Default);
    MTModuleGroup.SUFService.Add(new HttpModule(), ModulePriority.Default);
    MTModuleGroup.SUFService.Add(new DLCModule(), ModulePriority.Default);
    MTModuleGroup.SUFService.Add(BundleModule.Create(), ModulePriority.Default);
    MTModuleGroup.SUFService.Add(new BuiltInDevCommandModule(), ModulePriority.Default);
    // Registered straight with GameSystem, outside any group, and only when running in the editor.
    if (Application.isEditor)
      GameSystem.RegisterModule(new AniGifModule());
  }

  private void ConfigureMTServiceModules()
  {
    ConfigureInputModules();
    ConfigureDevModules();
    ConfigureNetworkModules();
    ConfigureViewModules();
    ConfigureLogicModules();
    ConfigurePersonalDevModules();
  }

  private void ConfigureInputModules()
  {
    // The joystick module is added with Early priority, while everything else in this method uses
    // Default.
    ContigureJoystickModule();

    MTModuleGroup.Service.Add(new HapticModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new StorageModule<Model.BasicStorage>(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new StorageModule<Model.CostumeStorage>(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new StorageModule<Model.StoryStorage>(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new StorageModule<Model.StashStorage>(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new StorageModule<Model.SyncStorage>(), ModulePriority.Default);
  }

  private void ContigureJoystickModule()
  {
    var archetype = new Melvezo.JoystickModule();
    // Exactly one controller mapping is applied, chosen by platform. Windows is checked first,
    // then iOS, then Android, and any other platform gets the dummy mapping.
    if (UnityPlatform.IsForWindows)
    {
      JoystickConfig.InitXboxController(archetype);
    }
    else if (UnityPlatform.IsIOS)
    {
      JoystickConfig.InitMfiGameController(archetype);
    }
    else if (UnityPlatform.IsAndroid)
    {
      JoystickConfig.InitPs4Controller(archetype);
    }
    else
    {
      JoystickConfig.InitDummy(archetype);
    }

    MTModuleGroup.Service.Add(archetype, ModulePriority.Early);
  }

  private void ConfigureDevModules()
  {
    if (GameSystem.IsConfigOn("DebugMenu"))
      GameSystem.RequireModule<SlackModule>();

    // The remote command client is only for device builds. It needs DebugMenu on,
    // EnableEditorCommandClient on (off when missing) and a non-empty BuildHostIP. It connects to
    // that host on port 54321.
    if (GameSystem.IsConfigOn("DebugMenu") && GameSystem.IsConfigOn("EnableEditorCommandClient", false) && Application.isEditor == false)
    {
      var buildHostIp = GameSystem.Config["BuildHostIP"];
      if (buildHostIp.IsNullOrEmpty() == false)
      {
        MessageLogOutput.Register();
        var client = new EditorCommandClient();
        GameSystem.RegisterModule(client);
        client.Open(buildHostIp, 54321);
      }
    }
  }

  private void ConfigureNetworkModules()
  {
    var toy = new ToyModule();
    toy.PushSenderId = "PUSH_SENDER_ID";
    toy.AllowGuest = UnityPlatform.IsIOS ? true : false; //플레이스토에선 Google Play Service가 기본 탑재됨
    toy.AllowPushService = true;
    MTModuleGroup.Service.Add(toy, ModulePriority.Default);
    MTModuleGroup.Service.Add(new NxAdsModule(), ModulePriority.Default);
    // The push and ads locale comes from the language code stored in basic storage.
    toy.SetLocale(Model.I18N.GetNPLocale(Model.BasicStorage.GetLangCode()));

    MTModuleGroup.Service.Add(new SnsImageDownloader(), ModulePriority.Default);

    var sseModule = new SSEModule();
    // The SSE log level is set only when SSELog is "Verbose" or "Info". Any other value keeps the
    // module's default level.
    if (GameSystem.IsConfigCase("SSELog", "Verbose")) sseModule.SseLogLevel = SilvervineServerEngine.LogLevel.Verbose;
    else if (GameSystem.IsConfigCase("SSELog", "Info")) sseModule.SseLogLevel = SilvervineServerEngine.LogLevel.Info;
    MTModuleGroup.Service.Add(sseModule, ModulePriority.Default);

    MTModuleGroup.Service.Add(new ServerModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new ConnectionModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new TimeModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new Heart(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new BatteryPack(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new InfiniteBooster(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new InventoryModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new MailModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new StageProgressModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new AttendanceModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new SyncReportModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new SyncBackupModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new LogoutModule(), ModulePriority.Default);

    MTModuleGroup.Service.Add(new EventScheduleModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new EventManagerModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new NonstopEventDataManager(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new TailorClassEventModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new SpecialCostumeEventModule(), ModulePriority.Default);

    // These dev modules are registered directly with GameSystem, not through a module group, and
    // only when DebugMenu is on.
    if (GameSystem.IsConfigOn("DebugMenu"))
    {
      GameSystem.RegisterModule(new ServerDevModule());

      GameSystem.RegisterModule(new DevEnvironmentModule());
    }

    MTModuleGroup.Service.Add(new AnalyticsController(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new Funnel(), ModulePriority.Default);

    MTModuleGroup.Service.Add(new BillingModule(), ModulePriority.Default);
  }

  private void ConfigureViewModules()
  {
    MTModuleGroup.Service.Add(new InputBlockModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new TransitionModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new LogCanvasController(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new NotificationModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new DialogModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new GrayScaleEffector(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new SoundModule(), ModulePriority.Default);

    RegisterAdMobModule();
  }

  private void RegisterAdMobModule()
  {
    var admobModule = new AdMobModule();
    admobModule.AppIdForAdMob = "ADMOB_APP_ID";
    admobModule.UseRewardBasedVideoAd = true;
    admobModule.UseInterstitialAd = true;
    // Test ads follow the UseTestAd config flag.
    admobModule.EnableTestMode = GameSystem.IsConfigOn("UseTestAd");
    MTModuleGroup.Service.Add(admobModule, ModulePriority.Default);

    // The maximum content rating extra is added to the module's builder after the module is added
    // to the group.
    admobModule.Builder.AddExtra("max_ad_content_rating", "T");
  }

  private void ConfigureLogicModules()
  {
    // Without the game DB nothing below can work, so a failed load throws and stops module setup.
    // The message is kept in Korean.
    if (!Model.GameDB.Initialize())
      throw new Exception("DB를 로드하는데 실패하였습니다.");

    Model.SpineDB.Load();
    Model.StoryQuestDB.Load();
    Model.ClearRewardDB.Load();
    Model.EventRewardDB.Load();
    Model.ColorPresetDB.Load();
    Model.CostumeSaleDB.Load();
    // The language is switched only after the DB tables above are loaded.
    var langCode = Model.BasicStorage.LangCode.ToEnum<Common.LangCode>();
    Model.I18N.ChangeLanguage(langCode);

    MTModuleGroup.Service.Add(new QuestGroupModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new StageAdjustModule(), ModulePriority.Default);

    MTModuleGroup.Service.Add(new SpecialOfferModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new Scouter(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new LocalPushModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new BackKeyModule(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new SafeAreaController(), ModulePriority.Default);
    MTModuleGroup.Service.Add(new AppStateModule(), ModulePriority.Default);
  }

  private void ConfigurePersonalDevModules()
  {
    // Dev modules for personal builds are registered only when PersonalDev is on.
    if (GameSystem.IsConfigOn("PersonalDev") == false)
      return;

    PersonalDev.RegisterDevModule();
  }

  private void ConfigureGamePlayModules()
  {
  }

  private void LoadConfigVariables()
  {
    // Sources are loaded in this order: directives, build info, the common asset, the variant
    // asset and, for PersonalDev, the personal asset.
    DirectiveToConfig.Apply();

    var vars = GameSystem.Config;
    vars.LoadBuildInfoVariables();

    var config = Resources.Load<ConfigVariableAsset>("Config/CommonConfig");
    vars.Load(config);

    // The variant name must already be set by an earlier source. It picks the asset, so a Variant
    // of "Live" loads Config/VariantConfig_Live.
    var variant = vars["Variant"];
    var variantConfig = Resources.Load<ConfigVariableAsset>($"Config/VariantConfig_{variant}");
    vars.Load(variantConfig);

    if (GameSystem.IsConfigOn("PersonalDev"))
    {
      var personalConfig = Resources.Load<ConfigVariableAsset>($"Config/VariantConfig_PersonalDev");
      // The personal asset is optional. If it is missing, only a warning is logged and loading
      // continues.
      if (personalConfig != null)
        vars.Load(personalConfig);
      else
        Debug.LogWarning($"There exist No VariantConfig_PersonalDev.asset");
    }
  }

  private void CheckIntegrity()
  {
    // Skipped in the editor, and outside the editor it only runs for the Live variant.
    if (UnityPlatform.IsEditor)
      return;

    if (GameSystem.IsConfigCase("Variant", "Live"))
    {
      var timer = new Timer();
      // Where the genuine check is unavailable, the outcome is only logged and start-up continues.
      // An altered package logs an error and throws. A genuine one logs how long the check took.
      if (Application.genuineCheckAvailable == true)
      {
        if (Application.genuine == false)
        {
          Debug.LogError($"CheckIntegrity: package altered!!");
          throw new Exception("Package integrity is invalid");
        }
        else
        {
          Debug.Log($"CheckIntegrity: {timer.Elapsed}s.");
        }
      }
      else
      {
        Debug.Log($"CheckIntegrity: Not avaiable");
      }
    }
  }
  #endregion Targeting SUF

  #region Targeting Util
  private void ConfigureLogger()
  {
    // Storage and Unity log outputs are always registered.
    StorageLogOutput.Register();
    UnityLogOutput.Register();
    // The file log goes to Logs/Log.txt under the project path and is off unless EnableFileLog is
    // set.
    if (GameSystem.IsConfigOn("EnableFileLog", false))
      FileLogOutput.Register(UnityPath.ProjectToFullPath("Logs/Log.txt"), true, false);

    if (GameSystem.IsConfigOn("EnableSheetLog", false))
      SheetLogOutput.Register("https://script.google.com/macros/s/SHEET_LOG_SCRIPT_ID/exec");
  }

  private void ConfigureDebugEnvironment()
  {
    // The command manager and its key and click bindings all follow the single DebugMenu flag.
    GameSystem.CommandManager.IsEnabled = GameSystem.IsConfigOn("DebugMenu");
    GameSystem.CommandManager.UseKeyBind = GameSystem.IsConfigOn("DebugMenu");
    GameSystem.CommandManager.UseClickBind = GameSystem.IsConfigOn("DebugMenu");
  }

  private void ConfigureLibraries()
  {
    // Sets DOTween's capacity to 100 tweeners and 40 sequences.
    DG.Tweening.DOTween.Init().SetCapacity(100, 40);
  }

  private void Configure60Fps()
  {
    // WebGL keeps its default frame rate, while every platform keeps running in the background.
    if (!UnityPlatform.IsForWebGL)
      Application.targetFrameRate = 60;

    Application.runInBackground = true;
  }

  private void ConfigureRuntimeScript()
  {
    // MinSourceModTime holds a DateTime in binary form as an integer string. long.Parse throws if
    // the value is not a number. When the value is empty, the minimum is left unset.
    var minInputDataString = GameSystem.Config.Get("MinSourceModTime");
    if (minInputDataString.IsNullOrEmpty() == false)
    {
      var minInputModTime = DateTime.FromBinary(long.Parse(minInputDataString));
      GameSystem.RuntimeAssembly.MinInputModTime = minInputModTime;
    }

    var dllSetting = new MTDllSetting();
    GameSystem.RuntimeAssembly.Initialize(dllSetting);
  }
  #endregion Targeting Util
}
