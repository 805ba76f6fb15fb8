using UnityEngine;
using UnityEngine.Networking;
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.LevelGeneration;

// In order to use GameSave, SecureInteger has to be serializable
// In order to save secure integer it has to be converted back to int
[System.Serializable]
public class GameSaveObject
{
	/// <summary>
	/// Plain fields are serialized directly; the currencies go through secure values and their int
	/// copies.
	/// </summary>
	public int pointsTotal;
	public int bestResult;
	public long syncTimestamp;
    public bool tutorialDone;
    public bool initialScreensSeen;

    // Note: int values have to be converted to secure values on load,
    // Cannot serialize and deserialize secure values (it will break and save will be lost!)
    [SerializeField]
    int softCurrency; // For backwards compatibility, don't touch
    [SerializeField]
    int hardCurrency; // For backwards compatibility, don't touch
    [SerializeField]
    int experience; // For backwards compatibility, don't touch

	/// <summary>
	/// Secure values are not serialized; they are rebuilt from the int fields by LoadSecureStats.
	/// </summary>
	[System.NonSerialized]
	public SecureInteger SoftCurrency = new SecureInteger (0);
	[System.NonSerialized]
	public SecureInteger HardCurrency = new SecureInteger (10);
	[System.NonSerialized]
	public SecureInteger CheckpointStarts = new SecureInteger (10);
	[System.NonSerialized]
	public SecureInteger Experience = new SecureInteger (0);

    /// <summary>
    /// Defaults to 10, matching the secure default, so an older save without this field keeps 10
    /// starts.
    /// </summary>
    [SerializeField]
    int checkpointStarts = 10; // For backwards compatibility, don't touch

	public GameSaveObject()
	{
	}

	/// <summary>
	/// This has to run before every serialization so the int fields match the live secure values.
	/// </summary>
	public void PrepareSave()
	{
		experience = Experience.GetValue ();
		softCurrency = SoftCurrency.GetValue ();
		hardCurrency = HardCurrency.GetValue ();
		checkpointStarts = CheckpointStarts.GetValue ();
	}

	public void LoadSecureStats()
	{
		Experience.SetValue (experience);
		SoftCurrency.SetValue (softCurrency);
		HardCurrency.SetValue (hardCurrency);
		CheckpointStarts.SetValue (checkpointStarts);
	}
}
