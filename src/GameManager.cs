using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Quests;
using Assets.Scripts.Utils;
using Player;
using UnityEngine;

/// <summary>
/// Runs a level: prepares it, opens the HUD and the tap-to-start popup, counts down, starts the
/// soundtrack and the run, passes the HUD's taps to the player, sends the gameplay events, and ends
/// in GameOver or GameFinished. It sits on the level's object named "GameManager", with the
/// soundtrack's AudioSource. The game flow (Events.GameFlowInput) is its public methods TapToStart,
/// Pause, Resume, Repeat and RepeatFromCheckpoint.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class GameManager : MonoBehaviourWrapper
{
    /// <summary>
    /// Objects soft-destroyed during a run, which a restart brings back under these names.
    /// </summary>
    static readonly string[] respawnableTags = {
        "Coin", "Obstacle", "DestroyableObstacle", "PseudoObstacle", "Enemy",
        "JumpPointer", "AttackPointer", "TransparencyPointer", "RollPointer"
    };

    /// <summary>
    /// Share of the pointers hit that gives 3 stars, and 2 stars; a finished level has at least 1.
    /// </summary>
    public float threeStarsShare = 0.9f;
    public float twoStarsShare = 0.7f;

    Player.Player player;
    AutoPlayer autoPlayer;
    EnvironmentManager environment;
    GameplayUI gameplayUI;
    AudioSource soundtrack;

    bool running = false;
    bool musicStarted = false;
    float lastPlayerX;
    float startCameraX;

    List<Checkpoint> checkpoints = new List<Checkpoint>();
    Checkpoint currentCheckpoint = null;
    Dictionary<GameObject, string> originalNames = new Dictionary<GameObject, string>();
    Queue<GameObject> spikes = new Queue<GameObject>();

    int pointersHit, pointersMissed;
    int checkpointPointersHit, checkpointPointersMissed;

    public float MusicDelay { get; set; }

    public float SongLength
    {
        get { return soundtrack != null && soundtrack.clip != null ? soundtrack.clip.length : 0f; }
    }

    public IEnumerable<Checkpoint> CheckpointList
    {
        get { return checkpoints; }
    }

    public string CurrentLevelName
    {
        get { return Manager<MainManager>.Instance().GetChosenLevelName(); }
    }

    public MainManager.DifficultyLevel CurrentDifficulty
    {
        get { return Manager<MainManager>.Instance().GetCurrentDifficultyLevel(); }
    }

    /// <summary>
    /// Waits one frame, so the player and the level objects have run their Start.
    /// </summary>
    protected override IEnumerator Init()
    {
        yield return null;
        PrepareLevel();
    }

    void PrepareLevel()
    {
        player = GameObjects.GetPlayer();
        autoPlayer = GameObject.Find("AutoPlayer")?.GetComponent<AutoPlayer>();
        environment = FindObjectOfType<EnvironmentManager>();
        soundtrack = GetComponent<AudioSource>();
        gameplayUI = ScreenManager.Instance().GetScreenByName("GameplayUI") as GameplayUI;
        MusicDelay = Manager<MainManager>.Instance().MusicDelay;
        startCameraX = Camera.main.transform.position.x;

        checkpoints = GameObject.FindGameObjectsWithTag("Checkpoint")
            .Select(go => go.GetComponent<Checkpoint>())
            .Where(checkpoint => checkpoint != null)
            .OrderBy(checkpoint => checkpoint.GetSpawnPoint().x)
            .ToList();

        originalNames.Clear();
        foreach (string tag in respawnableTags)
        {
            foreach (GameObject go in GameObject.FindGameObjectsWithTag(tag))
            {
                originalNames[go] = go.name;
            }
        }
        // Spiders and dragonflies take their contact themselves, under no tag of the list.
        foreach (Enemy.Enemy enemy in FindObjectsOfType<Enemy.Enemy>())
        {
            originalNames[enemy.gameObject] = enemy.gameObject.name;
        }

        LevelSaveSystem().stars = 0;

        if (!player.InventoryAttached)
        {
            Manager<InventoryManager>.Instance().AttachActivePowerup(player);
        }

        Repeat();
    }

    #region Game flow

    /// <summary>
    /// The run starts after a countdown of 3, 2, 1 on the HUD.
    /// </summary>
    public void TapToStart()
    {
        if (running)
        {
            return;
        }
        ScreenManager.Instance().ClosePopup();
        TryStartCoroutine("countdown", Countdown());
    }

    IEnumerator Countdown()
    {
        for (int i = 3; i > 0; i--)
        {
            gameplayUI.UpdateReadyTimer(i);
            yield return new WaitForSeconds(1f);
        }
        gameplayUI.HideReadyTimer();
        StartRun();
    }

    void StartRun()
    {
        player.InitializeEventsPointers();
        autoPlayer?.InitPointers();

        // Played from the point the player stands at, so that GetSoundtrackTime equals x / speed.
        soundtrack.Play();
        soundtrack.time = Mathf.Max(0f, player.GetTimeByCurrentPosition() - MusicDelay);
        musicStarted = true;
        running = true;
        player.enabled = true;
        player.StartRun();
    }

    void StopRun()
    {
        running = false;
        soundtrack.Pause();
        player.enabled = false;
    }

    public void Pause()
    {
        if (!running)
        {
            return;
        }
        Time.timeScale = 0f;
        soundtrack.Pause();
    }

    public void Resume()
    {
        if (!running)
        {
            return;
        }
        Time.timeScale = 1f;
        soundtrack.UnPause();
    }

    /// <summary>
    /// Starts the level again from its beginning: every object comes back.
    /// </summary>
    public void Repeat()
    {
        LevelSaveSystem().Cleanup();
        LevelSaveSystem().coins = 0;
        currentCheckpoint = null;
        pointersHit = pointersMissed = 0;
        checkpointPointersHit = checkpointPointersMissed = 0;

        RestartRun(false);
        BuildSpikes(lastPlayerX);
        // The player stands on the ground from the start; the ground it overlaps before the run
        // gives no landing.
        player.PutOnGround();
        ResetBackgrounds(0f);
        OpenLevelScreens();
    }

    /// <summary>
    /// Starts again at the last checkpoint crossed, spending one checkpoint start: what was removed
    /// before the checkpoint stays removed, and the points are those saved at it.
    /// </summary>
    public void RepeatFromCheckpoint()
    {
        SecureInteger checkpointStarts = GameSaveSystem().Data().GameSaveObject.CheckpointStarts;
        if (currentCheckpoint == null || checkpointStarts.GetValue() < 1)
        {
            Repeat();
            return;
        }
        checkpointStarts.AddValue(-1);
        GameSaveSystem().SaveToStorage();
        pointersHit = checkpointPointersHit;
        pointersMissed = checkpointPointersMissed;

        RestartRun(true);
        player.UpdatePosition(currentCheckpoint.GetSpawnPoint());
        PlayerPositionChanged(player.GetPosition().x);
        player.Points = LevelSaveSystem().points;
        BuildSpikes(lastPlayerX);
        ResetBackgrounds(Camera.main.transform.position.x - startCameraX);
        OpenLevelScreens();
        gameplayUI.UpdateToSaveObjects();
    }

    void RestartRun(bool fromCheckpoint)
    {
        Time.timeScale = 1f;
        running = false;
        musicStarted = false;
        soundtrack.Stop();
        TryStopCoroutine("countdown");

        RespawnObjects(fromCheckpoint);
        DestroyableObstacle.ResetQueue();

        player.enabled = true;
        player.Reset();
        lastPlayerX = player.GetPosition().x;

        EventManager.TriggerEvent("Reset");
    }

    void RespawnObjects(bool fromCheckpoint)
    {
        foreach (KeyValuePair<GameObject, string> entry in originalNames)
        {
            GameObject go = entry.Key;
            if (!go || (fromCheckpoint && LevelSaveSystem().IsRemoved(go.GetInstanceID().ToString())))
            {
                continue;
            }
            GameObjects.Respawn(go, entry.Value);
            GameObjects.EnableSpriteRenderers(go);
            Collider2D c = go.GetComponent<Collider2D>();
            if (c != null)
            {
                c.enabled = true;
            }
            go.GetComponent<Enemy.Enemy>()?.Reset();
        }
    }

    void ResetBackgrounds(float cameraDeltaX)
    {
        if (environment == null)
        {
            return;
        }
        environment.ResetBackgroundsPositions();
        environment.MoveBackgrounds(cameraDeltaX);
        environment.ResetCamera();
    }

    void OpenLevelScreens()
    {
        ScreenManager.Instance().ClosePopup();
        ScreenManager.Instance().Open(gameplayUI);
        gameplayUI.ShowButtonsForCurrentDifficultyLevel();
        // Over the HUD, whose points counter it hides while it shows the skins' multiplier.
        ScreenManager.Instance().OpenPopup("TapToStartPopup", gameplayUI);

        // The auto player needs no tap.
        if (autoPlayer != null && autoPlayer.isActiveAndEnabled)
        {
            TapToStart();
        }
    }

    public void GameOver()
    {
        StopRun();
        Manager<QuestManager>.Instance().Save();
        // With the checkpoint starts left; a restart from a checkpoint needs one.
        ScreenManager.Instance().OpenGameplayPopup("YouFailedPopup").HandleCheckpoints();
    }

    /// <summary>
    /// Called by the player at the finish, after it has saved the points and stars.
    /// </summary>
    public void GameFinished()
    {
        StopRun();

        EventManager.TriggerEvent("MetaEvent", new MetaEvent(MetaEventType.GameWon, new StringToStringDictionary {
            {"points", player.Points.ToString()},
            {"stars", GetStars().ToString()},
            {"level", Manager<MainManager>.Instance().GetLevelNumber(CurrentLevelName).ToString()},
            {"difficulty", ((int)CurrentDifficulty).ToString()},
            {"skin", Manager<InventoryManager>.Instance().SkinSelected?.skinId},
            {"mapName", CurrentLevelName}
        }));

        LevelSaveManager.Instance.MarkLevelCompleted(CurrentLevelName);
        LevelSaveManager.UpdateUnlocked();
        LevelSaveSystem().SaveToStorage();
        Manager<QuestManager>.Instance().Save();
        if (MainManager.TutorialMode)
        {
            GameSaveSystem().Data().GameSaveObject.tutorialDone = true;
            Manager<MainManager>.Instance().SaveGameState();
        }

        ScreenManager.Instance().OpenGameplayPopup("YouWinPopup");
    }

    public void SetCurrentCheckpoint(Checkpoint checkpoint)
    {
        currentCheckpoint = checkpoint;
        checkpointPointersHit = pointersHit;
        checkpointPointersMissed = pointersMissed;
    }

    #endregion

    #region Input

    public void JumpClick()
    {
        Click(Events.Input.JumpClick);
    }

    public void AttackClick()
    {
        Click(Events.Input.AttackClick);
    }

    public void TransparencyClick()
    {
        Click(Events.Input.TransparencyClick);
    }

    public void StartRollClick()
    {
        Click(Events.Input.Roll);
    }

    public void StopRollClick()
    {
        Click(Events.Input.StopRoll);
    }

    /// <summary>
    /// Taps before the run starts are dropped; the player would take a queued one as a wrong press.
    /// </summary>
    void Click(Events.Input ev)
    {
        if (running && !player.ShouldIgnoreInput(ev))
        {
            player.EnqueueInputEvent(ev);
        }
    }

    #endregion

    #region Run

    /// <summary>
    /// The soundtrack's time shifted by the music delay; before the music starts, the time of the
    /// player's position.
    /// </summary>
    public float GetSoundtrackTime()
    {
        if (!musicStarted)
        {
            return player != null ? player.GetTimeByCurrentPosition() : 0f;
        }
        return soundtrack.time + MusicDelay;
    }

    public void PlayerPositionChanged(float x)
    {
        lastPlayerX = x;
    }

    /// <summary>
    /// Each spike the player has passed without touching it counts as jumped.
    /// </summary>
    public void ProcessSpikes(float x)
    {
        while (spikes.Count > 0 && spikes.Peek().transform.position.x < x)
        {
            if (!GameObjects.IsDestroyed(spikes.Dequeue()))
            {
                PutEvent(GameplayEventType.JumpedSpike);
            }
        }
    }

    void BuildSpikes(float x)
    {
        spikes = new Queue<GameObject>(GameObject.FindGameObjectsWithTag("Obstacle")
            .Where(spike => spike.transform.position.x >= x)
            .OrderBy(spike => spike.transform.position.x));
    }

    public void PutEvent(GameplayEvent ev)
    {
        CountPointer((GameplayEventType)ev.EventType);
        EventManager.TriggerEvent("GameplayEvent", ev);
    }

    public void PutEvent(GameplayEventType type, Dictionary<string, string> meta = null)
    {
        PutEvent(new GameplayEvent(type, meta == null ? null : new StringToStringDictionary(meta)));
    }

    void CountPointer(GameplayEventType type)
    {
        switch (type)
        {
            case GameplayEventType.AttackHit:
            case GameplayEventType.SuccessfulJump:
            case GameplayEventType.SuccessfulRollStart:
            case GameplayEventType.SuccessfullRollStop:
            case GameplayEventType.TransparencyHit:
                pointersHit++;
                break;
            case GameplayEventType.AttackMissed:
            case GameplayEventType.JumpMissed:
            case GameplayEventType.StartRollDurationMissed:
            case GameplayEventType.ExtendRollDurationMissed:
            case GameplayEventType.RollStopMissed:
            case GameplayEventType.TransparencyMissed:
                pointersMissed++;
                break;
        }
    }

    /// <summary>
    /// 3, 2 or 1 by the share of the pointers hit; 3 in a level without pointers.
    /// </summary>
    public int GetStars()
    {
        int total = pointersHit + pointersMissed;
        float share = total > 0 ? (float)pointersHit / total : 1f;
        return share >= threeStarsShare ? 3 : share >= twoStarsShare ? 2 : 1;
    }

    /// <summary>
    /// The skins' combo bonus; none in the tutorial.
    /// </summary>
    public float GetPointsMultiplier()
    {
        return MainManager.TutorialMode ? 1f : 1f + Manager<InventoryManager>.Instance().SkinsTotalComboBonus;
    }

    #endregion
}
