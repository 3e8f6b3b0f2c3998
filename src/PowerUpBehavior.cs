using UnityEngine;

/// <summary>
/// A power-up lying on a cell: a living player who walks onto it gets its power.
/// </summary>
public class PowerUpBehavior : MonoBehaviour
{
    public ArenaManager.PowerUp type;

    void OnTriggerEnter(Collider other)
    {
        PlayerController player = other.GetComponent<PlayerController>();
        if (player != null && player.IsAlive())
        {
            player.AddPowerUp(type);
            RemovePowerUp();
        }
    }

    /// <summary>
    /// A blast reached it.
    /// </summary>
    public void CollectPowerUp()
    {
        RemovePowerUp();
    }

    public void RemovePowerUp()
    {
        ArenaManager.Instance().SetGridComponent(transform.position, ArenaManager.GridComponent.Free);
        Destroy(gameObject);
    }
}
