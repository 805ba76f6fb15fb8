using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Managers;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Base of the game's behaviours: a one-time Init coroutine started from OnEnable, keyed and timed
/// coroutines, soft destruction and access to the saves and the game manager. It declares no Awake
/// or Start, which subclasses declare for themselves.
/// </summary>
public class MonoBehaviourWrapper : MonoBehaviour
{
    private static SaveSystem<GameSave> gameSaveSystem;

    /// <summary>
    /// Set when Init has finished.
    /// </summary>
    protected bool initialized;
    private bool initStarted;

    /// <summary>
    /// Log lines whose tag equals this are printed; the others are dropped.
    /// </summary>
    public string logTag = string.Empty;

    private class KeyedCoroutine
    {
        public MonoBehaviour host;
        public IEnumerator routine;
        public Coroutine coroutine;
    }

    private Dictionary<string, KeyedCoroutine> keyedCoroutines = new Dictionary<string, KeyedCoroutine>();

    protected virtual void OnEnable()
    {
        if (!initStarted)
        {
            initStarted = true;
            StartCoroutine(RunInit());
        }
    }

    /// <summary>
    /// Keyed coroutines of this object stop when it is disabled, which frees their keys.
    /// </summary>
    protected virtual void OnDisable()
    {
        new List<string>(keyedCoroutines.Keys).ForEach(key =>
        {
            if (keyedCoroutines[key].host == this)
            {
                TryStopCoroutine(key);
            }
        });
    }

    private void OnValidate()
    {
        SelfOnValidate();
    }

    private IEnumerator RunInit()
    {
        yield return Init();
        initialized = true;
    }

    protected virtual IEnumerator Init()
    {
        yield break;
    }

    protected virtual void SelfOnValidate()
    {
    }

    protected void Log(string msg, string tag)
    {
        if (tag == logTag)
        {
            Debug.Log(tag + ": " + msg);
        }
    }

    #region Coroutines

    /// <summary>
    /// Starts the routine unless one under the same key is still running; the key is freed when
    /// the routine ends or is stopped. An inactive object hosts it on the ScreenManager.
    /// </summary>
    public bool TryStartCoroutine(string key, IEnumerator routine)
    {
        if (keyedCoroutines.ContainsKey(key))
        {
            return false;
        }

        KeyedCoroutine keyed = new KeyedCoroutine()
        {
            host = isActiveAndEnabled ? this : ScreenManager.Instance(),
            routine = routine
        };
        keyedCoroutines[key] = keyed;
        keyed.coroutine = keyed.host.StartCoroutine(RunKeyedCoroutine(key, keyed));
        return true;
    }

    public void TryStopCoroutine(string key)
    {
        KeyedCoroutine keyed;
        if (!keyedCoroutines.TryGetValue(key, out keyed))
        {
            return;
        }

        keyedCoroutines.Remove(key);
        if (keyed.coroutine != null && keyed.host)
        {
            keyed.host.StopCoroutine(keyed.coroutine);
        }
    }

    private bool IsKeyedRunning(string key, KeyedCoroutine keyed)
    {
        KeyedCoroutine current;
        return keyedCoroutines.TryGetValue(key, out current) && current == keyed;
    }

    private IEnumerator RunKeyedCoroutine(string key, KeyedCoroutine keyed)
    {
        while (IsKeyedRunning(key, keyed) && keyed.routine.MoveNext())
        {
            yield return keyed.routine.Current;
        }

        if (IsKeyedRunning(key, keyed))
        {
            keyedCoroutines.Remove(key);
        }
    }

    public Coroutine StartDelayedCoroutine(Action action, float delay)
    {
        return StartCoroutine(DelayedActionCoroutine(action, delay, false));
    }

    public Coroutine StartRepeatingCoroutine(Action action, float period)
    {
        return StartCoroutine(RepeatingActionCoroutine(action, period));
    }

    /// <summary>
    /// Waits in real time, so a paused game does not hold the screens back.
    /// </summary>
    public IEnumerator WaitingActionCoroutine(Action action, float delay)
    {
        return DelayedActionCoroutine(action, delay, true);
    }

    private IEnumerator DelayedActionCoroutine(Action action, float delay, bool realtime)
    {
        if (realtime)
        {
            yield return new WaitForSecondsRealtime(delay);
        }
        else
        {
            yield return new WaitForSeconds(delay);
        }
        action();
    }

    private IEnumerator RepeatingActionCoroutine(Action action, float period)
    {
        while (true)
        {
            yield return new WaitForSeconds(period);
            action();
        }
    }

    /// <summary>
    /// Downloads an image; the action gets the texture only when the download succeeded.
    /// </summary>
    public IEnumerator GetRemoteImg(string url, Action<Texture> onLoaded)
    {
        using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url))
        {
            yield return uwr.SendWebRequest();

            if (string.IsNullOrEmpty(uwr.error))
            {
                onLoaded(DownloadHandlerTexture.GetContent(uwr));
            }
        }
    }

    #endregion

    #region Destruction

    public virtual void ForceDestroy()
    {
        MarkAsDestroyed(gameObject);
    }

    public bool IsDestroyed()
    {
        return GameObjects.IsDestroyed(gameObject);
    }

    public void MarkAsDestroyed(GameObject go)
    {
        GameObjects.MarkAsDestroyed(go);
    }

    /// <summary>
    /// The instance id is taken before the object is renamed, and the level save keeps it so the
    /// object stays removed after a restart from a checkpoint.
    /// </summary>
    public void SaveAndMarkAsDestroyed(GameObject go)
    {
        string instanceID = go.GetInstanceID().ToString();
        LevelSaveSystem().EnqueueRemoved(instanceID);
        GameObjects.MarkAsDestroyed(go);
    }

    #endregion

    #region Saves and game

    /// <summary>
    /// One game save shared by every behaviour, read from storage on first use.
    /// </summary>
    public SaveSystem<GameSave> GameSaveSystem()
    {
        if (gameSaveSystem == null)
        {
            LoadGameSave();
        }
        return gameSaveSystem;
    }

    protected static void LoadGameSave()
    {
        gameSaveSystem = new SaveSystem<GameSave>("game");
        gameSaveSystem.FromStorage();
    }

    public LevelsSave LevelSaveSystem()
    {
        return LevelSaveManager.Instance.LevelSaveSystem;
    }

    public GameManager GameManager()
    {
        return GameObjects.GetGameManager();
    }

    public float GetSoundtrackTime()
    {
        return GameManager().GetSoundtrackTime();
    }

    #endregion
}
