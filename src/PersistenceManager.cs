/*
 * Serializes PersistentState with DataContractSerializer to state.xml under
 * Application.persistentDataPath, and reads it back from there. The State getter loads lazily, so
 * its first caller reads the file once, even when that caller is Save; later calls reuse the
 * cached object.
 */
using System.IO;
using System.Runtime.Serialization;
using Assets.Scripts.Entities;
using UnityEngine;

/// <summary>
/// Keeps the player's PersistentState: loaded from the save on first use, a new one where there is none, and saved
/// when the application pauses or quits.
/// </summary>
public class PersistenceManager : MonoBehaviour
{
    private PersistentState state;

    private static string SavePath
    {
        get { return Path.Combine(Application.persistentDataPath, "state.xml"); }
    }

    public PersistentState State
    {
        get
        {
            if (state == null)
            {
                state = Load();
            }
            return state;
        }
    }

    private static PersistentState Load()
    {
        if (File.Exists(SavePath))
        {
            using (FileStream stream = File.OpenRead(SavePath))
            {
                return (PersistentState)new DataContractSerializer(typeof(PersistentState)).ReadObject(stream);
            }
        }
        PersistentState newState = new PersistentState();
        // A fresh state marks its own default Character as owned, so the starting character counts
        // as owned from the start.
        newState.SetCharacterOwned(newState.Character);
        return newState;
    }

    public void Save()
    {
        // File.Create throws if the folder is missing, so the folder is made first;
        // CreateDirectory does nothing when it already exists.
        Directory.CreateDirectory(Application.persistentDataPath);
        using (FileStream stream = File.Create(SavePath))
        {
            new DataContractSerializer(typeof(PersistentState)).WriteObject(stream, State);
        }
    }

    void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Save();
        }
    }

    void OnApplicationQuit()
    {
        Save();
    }
}
