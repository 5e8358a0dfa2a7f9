// Stands in for the Switch save-data plug-in (FsSaveDataPlayerPrefs): on the console it commits PlayerPrefs to the save data; here that commit is PlayerPrefs.Save().
using UnityEngine;

/// <summary>The plug-in's PlayerPrefs committer; its instance always exists here.</summary>
public class FsSaveDataPlayerPrefs
{
    public static FsSaveDataPlayerPrefs instance { get; } = new FsSaveDataPlayerPrefs();

    /// <summary>Commits the PlayerPrefs.</summary>
    public void SavePlayerPrefs()
    {
        PlayerPrefs.Save();
    }
}
