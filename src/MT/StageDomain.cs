/*
 * Builds and tears down one stage by owning every stage module as a field. Setup calls each
 * module's Setup in declaration order, from StageData and Grid through Gravity, MatchTester and
 * MatchManager, with Stage and FlowControl last. It then registers the StageBuilder module by name
 * and dispatches Initialized. Cleanup reverses the flow: CleaningUp goes out first, then the
 * entity pools are emptied and StageBuilder is unregistered.
 */
using Melvezo;

namespace MT
{

  /// <summary>
  /// 스테이지 관리 모듈
  /// </summary>
  public class StageDomain : Domain
  {

    // 변수 /////////////////////////////////////////////////////////////////////

    [DomainSetup] public StageData StageData = new StageData();
    [DomainSetup] public TurnCounter TurnCounter = new TurnCounter();
    [DomainSetup] public Grid Grid = new Grid();
    [DomainSetup] public TileCounter TileCounter = new TileCounter();
    [DomainSetup] public DifficultyController DifficultyController = new DifficultyController();
    [DomainSetup] public Background Background = new Background();
    [DomainSetup] public Frame Frame = new Frame();
    [DomainSetup] public Gravity Gravity = new Gravity();
    [DomainSetup] public MatchTester MatchTester = new MatchTester();
    [DomainSetup] public SwapMatchRemover SwapMatchRemover = new SwapMatchRemover();
    [DomainSetup] public Adviser Adviser = new Adviser();
    [DomainSetup] public MatchManager MatchManager = new MatchManager();
    [DomainSetup] public Judge Judge = new Judge();
    [DomainSetup] public CoffeeChecker CoffeeChecker = new CoffeeChecker();
    [DomainSetup] public Muffler Muffler = new Muffler();
    [DomainSetup] public Wire Wire = new Wire();
    [DomainSetup] public GiftBox GiftBox = new GiftBox();
    [DomainSetup] public BombSpawner BombSpawner = new BombSpawner();
    [DomainSetup] public StageCameraController CameraController = new StageCameraController();
    [DomainSetup] public Focusing Focusing = new Focusing();
    [DomainSetup] public StageTutorial StageTutorial = new StageTutorial();
    [DomainSetup] public GravityWave GravityWave = new GravityWave();
    [DomainSetup] public ButterflyControlTower ButterflyControlTower = new ButterflyControlTower();
    [DomainSetup] [Pulser] public Stage Stage = new Stage();
    [DomainSetup] public FlowControl FlowControl = new FlowControl();


    // 메서드 /////////////////////////////////////////////////////////////////////

    public void Setup(StagePlayInfo playInfo)
    {
      this.BeginSetup();

      // StageData is the only module given the play info and is set up first; Stage.Setup later
      // reads it to size the action budget.
      this.StageData.Setup(playInfo);
      this.TurnCounter.Setup();
      this.Grid.Setup();
      this.TileCounter.Setup();
      this.DifficultyController.Setup();
      this.Background.Setup();
      this.Frame.Setup();
      this.Gravity.Setup();
      this.MatchTester.Setup();
      this.SwapMatchRemover.Setup();
      this.Adviser.Setup();
      // MatchManager is set up after the Grid and MatchTester it injects.
      this.MatchManager.Setup();
      this.Judge.Setup();
      this.CoffeeChecker.Setup();
      this.Muffler.Setup();
      this.Wire.Setup();
      this.GiftBox.Setup();
      this.BombSpawner.Setup();
      this.CameraController.Setup();
      this.Focusing.Setup();
      this.StageTutorial.Setup();
      this.GravityWave.Setup();
      this.ButterflyControlTower.Setup();
      this.Stage.Setup();
      this.FlowControl.Setup();

      GameSystem.DynamicRegisterModule("MT.StageBuilder");

      // Initialized follows every module's Setup, and MatchManager accepts matches only after
      // receiving it.
      new Initialized()
      {
        Domain = this,
      }.Dispatch();

      this.EndSetup();
    }


    protected override void OnCleanup()
    {
      // Dispatched before any pool is emptied, so MatchManager turns inactive and refuses new
      // matches while tiles and matches are cleaned up.
      new CleaningUp().Dispatch();

      EntitySystem.Cleanup<Objective>();
      EntitySystem.Cleanup<Tile>();
      EntitySystem.Cleanup<Match>();
      EntitySystem.Cleanup<Bomb>();
      EntitySystem.Cleanup<Generator>();
      EntitySystem.Cleanup<Vent>();
      EntitySystem.Cleanup<Portal>();
      EntitySystem.Cleanup<Gimmick>();
      EntitySystem.Cleanup<FXPlayer>();
      EntitySystem.Cleanup<TileLight>();
      EntitySystem.Cleanup<CubeBooster>();
      GameSystem.DynamicUnregisterModule("MT.StageBuilder");
    }


    public class Initialized : MessageBase
    {
      public StageDomain Domain;
    }


    public class CleaningUp : MessageBase
    {
    }

  } // class StageDomain

} // namespace MT
