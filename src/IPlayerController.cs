/*
 * Abstract base for player controllers. It stores one CallbackHandler and forwards string messages
 * to it, dropping them while none is set, and declares the character, life-state, bomb-list and
 * removal members each controller must supply.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class IPlayerController : MonoBehaviour {

    private CallbackHandler callback;

    /// <summary>
    /// Replaces any handler set earlier.
    /// </summary>
    public void SetCallback(CallbackHandler callback) {
        this.callback = callback;
    }

    public void SendCallbackMessage(string msg) {
        if (callback != null) {
            callback.SendCallbackMessage(msg);
        }
    }

    public abstract EntityLibrary.CharacterType Character { get; set; }

    public abstract void Kill(Vector3 dir);
    public abstract bool IsAlive();
    public abstract bool IsGhost();
    public abstract List<BombBehaviour> GetBombList();
    public abstract bool IsStandingStill();
    public abstract void RemovePlayer();

}
