/*
 * Runs a fixed list of level tests one after another. RunTests subscribes to meta and gameplay
 * events, queues the levels and loads the first. A Death or GameWon event logs the result and
 * loads the next level, and after the last test the application quits. Each log line is appended
 * to a file and prefixed with the current level and difficulty.
 */
using Assets.Scripts.Managers;
using Assets.Scripts.Quests;
using System.IO;
using UnityEngine;

public class TestManager : Assets.Scripts.Managers.Manager<TestManager>
{
    private class LevelTest
    {
        public string levelName;
        public MainManager.DifficultyLevel difficulty;

        public LevelTest(string levelName, MainManager.DifficultyLevel difficulty)
        {
            this.levelName = levelName;
            this.difficulty = difficulty;
        }
    }

    private System.Collections.Generic.List<LevelTest> levelTests = new System.Collections.Generic.List<LevelTest>();
    /// <summary>
    /// -1 means no test has started; NextTest increments before indexing, so the first test is
    /// index 0.
    /// </summary>
    private int currentTestIdx = -1;

    public void RunTests()
    {
        EventManager.StartListening("MetaEvent", OnMetaEvent);
        EventManager.StartListening("GameplayEvent", OnGameplayEvent);

        levelTests.Add(new LevelTest("Elec1", MainManager.DifficultyLevel.Normal));
        levelTests.Add(new LevelTest("Shake It Off", MainManager.DifficultyLevel.Normal));
        levelTests.Add(new LevelTest("Pirates", MainManager.DifficultyLevel.Normal));
        
        NextTest();
    }

    private void RunTest(LevelTest levelTest)
    {
        Log("LOAD SCENE");
        Manager<MainManager>.Instance().SetDifficultyLevel(levelTest.difficulty);
        Manager<MainManager>.Instance().LoadLevelScene(levelTest.levelName, levelTest.difficulty);
    }

    private void NextTest()
    {
        // With three tests, after index 2 the check 2 + 1 == 3 holds and the application quits
        // instead of indexing past the end.
        if (currentTestIdx+1 == levelTests.Count)
        {
            Application.Quit();
            return;
        }
        RunTest(levelTests[currentTestIdx += 1]);
    }

    public void Log(string message)
    {
        var levelName = levelTests[currentTestIdx].levelName;
        var difficulty = levelTests[currentTestIdx].difficulty.ToString();
        // The file is opened in append mode and closed after each message, so lines from earlier
        // runs are kept.
        var sw = new System.IO.StreamWriter("/tmp/autotest.log", true);
        sw.WriteLine(string.Format("{0}, {1}: {2}", levelName, difficulty, message));
        sw.Close();
    }

    private void OnGameplayEvent(RtbEventData rtbEv) 
    {
        var gameManager = GameObjects.GetGameManager();
        var soundtrackTime = gameManager.GetSoundtrackTime();
        var ev = (GameplayEvent)rtbEv;
        // Other gameplay event types are ignored. A lost life is only logged, while Death ends the
        // current test.
        switch((GameplayEventType)ev.EventType)
        {
            case GameplayEventType.LifeLose:
                Log(string.Format("PLAYER LOST LIFE - {0}", soundtrackTime));
                break;
            case GameplayEventType.Death:
                Log(string.Format("PLAYER DIED - {0}", soundtrackTime));
                NextTest();
                break;
        }
    }

    private void OnMetaEvent(RtbEventData rtbEv)
    {
        var ev = (MetaEvent)rtbEv;
        switch((MetaEventType)ev.EventType)
        {
            case MetaEventType.GameWon:
                Log(string.Format("GAME FINISHED. points:{0}, stars: {1}", 
                    ev.GetMetaData("points"),
                    ev.GetMetaData("stars")));
                NextTest();
                break;
        }
    }
}
