/*
 * Runs one level's flow on top of the screen controller. Start logs the level and looks up its
 * reward. It hooks the bike's first input to start the timer, and the crash and last checkpoint
 * events to show the crashed and game over screens. Each frame the cancel button acts according to
 * the current screen, and on the in-game, pause or crashed screen the restart button restarts. A
 * full restart resets the timer and rearms first input, and a checkpoint restart resumes the
 * timer. Time scale is 0 while paused, or after finishing with no game-over sequence, and 1
 * otherwise.
 */
using VelraVel.Common.Runtime.Gui;
using VelraVel.Common.Runtime.Utils;
using UnityEngine;

public class LevelController : ScreenController
{
    [SerializeField]
    private BikeController _bikeController;

    [SerializeField]
    private SpawnController _spawnController;
    
    [SerializeField]
    private CheckpointManager _checkpointManager;
    
    [SerializeField]
    private BaseScreen _statScreen;

    [SerializeField]
    private SkipLevelScreen _skipLevelScreen;
    
    [SerializeField]
    private Timer _timer;

    [SerializeField]
    private GameOverSequence _gameOverSequence;

    private LevelData _levelData;
    private LevelReward _levelReward;
    private LevelManager _levelManager;
    private LevelAnalytics _levelAnalytics;

    #region Properties

    public bool FirstPlay { get; private set; }
    
    public float BestTime { get; private set; }
    public float CurrentTime { get; private set; }

    public LevelReward LevelReward
    {
        get
        {
            return _levelReward;
        }
    }

    public BikeController BikeController
    {
        get
        {
            return _bikeController;
        }
    }

    #endregion

    #region Methods
    protected override void Start()
    {
        _levelManager = LevelManager.Instance;

        _levelAnalytics = LevelAnalytics.Instance;

        _levelData = _levelManager.CurrentLevelData;
        
        _levelAnalytics.LogLevelStarted(_levelData);

        // FirstPlay is true only when the level was not completed before this run started.
        FirstPlay = !_levelData.Completed;

        var achievementDictionary = LevelRewardsSettings.Instance.LevelAchievements;

        // A level with no entry leaves LevelReward null.
        if (achievementDictionary.ContainsKey(_levelData.UniqueId))
        {
            _levelReward = achievementDictionary[_levelData.UniqueId];
        }

        if (_bikeController == null)
        {
            return;
        }   

        _bikeController.OnFirstInput.AddListener(StartLevel);
        _bikeController.OnBikeCrashed.AddListener(OnBikeCrashed);

        if (_checkpointManager != null)
        {
            _checkpointManager.InitializeCheckpoints(_timer, _levelManager.CurrentLevelData);
            _checkpointManager.OnLastCheckpointReached.AddListener(OnLastCheckpointReached);
        }

        // Time.timeScale is global, so this clears a zero left by a paused or finished level.
        Time.timeScale = 1f;

        base.Start();
    }

    protected override void Update()
    {
        if (_playerInput.GetButtonDown((int) DefaultActionId.Cancel))
        {
            HandleEscape();
        }

        // Restart input works only in game, paused or crashed.
        if (_currentScreenIndex != ScreenIndex.InGame && _currentScreenIndex != ScreenIndex.PauseMenu && _currentScreenIndex != ScreenIndex.Crashed)
        {
            return;
        }

        if (_playerInput.GetButtonDown((int) DefaultActionId.Restart))
        {
            // A double press restarts the whole level, and a single press goes back to the last
            // checkpoint.
            if (_playerInput.GetButtonDoublePressDown((int)DefaultActionId.Restart))
            {
                RestartLevel();
            }
            else
            {
                RestartLastCheckpoint();
            }
            
        }
    }
    
    private void InitializeSerializedFields()
    {
        if (_bikeController == null)
        {
            _bikeController = FindObjectOfType<BikeController>();
        }

        if (_spawnController == null)
        {
            _spawnController = FindObjectOfType<SpawnController>();
        }

        if (_checkpointManager == null)
        {
            _checkpointManager = FindObjectOfType<CheckpointManager>();
        }

        if (_timer == null)
        {
            _timer = FindObjectOfType<Timer>();
        }

        if (_gameOverSequence == null)
        {
            _gameOverSequence = FindObjectOfType<GameOverSequence>();
        }
    }

    private void StartLevel()
    {
        if (_timer != null)
        {
            _timer.StartTimer();
        }

        if (_statScreen != null)
        {
            _statScreen.Show();
        }
    }

    private void OnBikeCrashed()
    {
        // A crash reported after the level ended leaves the game over screen in place.
        if (_currentScreenIndex == ScreenIndex.GameOver)
        {
            return;
        }

        if (_timer != null)
        {
            _timer.Pause();
        }
        
        _levelAnalytics.LogDeathForLevelData(_levelData, _bikeController.Body.position);

        ShowScreen(ScreenIndex.Crashed);
    }

    private void OnLastCheckpointReached(Component sender, CheckpointReachedEventArgs args)
    {
        if (_timer != null)
        {
            _timer.Pause();
        }

        _levelManager.CompleteLevel();

        CurrentTime = args.CurrentTime;
        // The best time is the smaller of the stored best and this run: 42.5 stored and 40.1 now
        // gives 40.1.
        BestTime = Mathf.Min(args.BestTime, CurrentTime);
        
        ShowScreen(ScreenIndex.GameOver);

        if (_statScreen != null)
        {
            _statScreen.Hide();
        }

        if (_gameOverSequence != null)
        {
            _gameOverSequence.TriggerSequence(this);
        }
        else
        {
            // With no sequence to run, game time stops as soon as the game over screen shows.
            Time.timeScale = 0f;
        }

        _levelAnalytics.LogLevelCompleted(_levelData, CurrentTime, BestTime);
    }

    private void HandleEscape()
    {
        // Cancel toggles pause, leaves game over for the main menu, restarts from the checkpoint
        // after a crash, and otherwise goes back one screen.
        switch (_currentScreenIndex)
        {
            case ScreenIndex.InGame:

                if (_timer != null)
                {
                    _timer.Pause();
                }
                Time.timeScale = 0f;
                ShowScreen(ScreenIndex.PauseMenu);
                break;

            case ScreenIndex.PauseMenu:

                if (_timer != null)
                {
                    _timer.Resume();
                }
                Time.timeScale = 1f;
                ShowPreviousScreen();
                break;

            case ScreenIndex.GameOver:
                _levelManager.LoadMainMenu();
                break;

            case ScreenIndex.Crashed:
                RestartLastCheckpoint();
                break;
            
            default:
                ShowPreviousScreen();
                break;
        }
    }

    public void RestartLevel()
    {
        if (_spawnController == null)
        {
            return;
        }

        AdvertManager.Instance.ShowInterstitial(false);

        if (_timer != null)
        {
            _timer.Restart(true);
        }

        if (_currentScreenIndex != ScreenIndex.InGame)
        {
            ShowPreviousScreen();
        }

        Time.timeScale = 1f;

        _spawnController.RespawnPlayer(true);

        // reset first input
        if (_bikeController != null)
        {
            // Rearming first input brakes the bike and holds the timer until the player
            // accelerates again, because StartLevel runs on that event.
            _bikeController.ResetFirstInput();
        }
    }

    public void RestartLastCheckpoint()
    {
        if (_spawnController == null)
        {
            return;
        }

        // With no checkpoint activated, a checkpoint restart becomes a full restart.
        if (_spawnController.NumberOfCheckpointActivated == 0)
        {
            RestartLevel();
            return;
        }

        AdvertManager.Instance.ShowInterstitial(false);

        if (_timer != null)
        {
            // The timer resumes rather than resets, so time spent before the crash still counts.
            _timer.Resume();
        }

        if (_currentScreenIndex != ScreenIndex.InGame)
        {
            ShowPreviousScreen();
        }

        Time.timeScale = 1f;

        _spawnController.RespawnPlayer(false);
    }

    public void SkipLevel()
    {
        if (_skipLevelScreen != null)
        {
            LevelData nextLevel = _skipLevelScreen.NextLevel;

            // A known, unlocked next level loads at once; otherwise the skip level screen is
            // shown.
            if (nextLevel != null && nextLevel.Locked == false)
            {
                _levelManager.LoadLevel(nextLevel.UniqueId, false);
                return;
            }
        }

        ShowScreen(ScreenIndex.SkipLevel);
    }
    #endregion

}
