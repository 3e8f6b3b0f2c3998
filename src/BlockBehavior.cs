/*
 * Drops a block from its spawn height onto the arena floor, or places it at once if it already
 * starts near the floor. Start picks the case. For a falling block it spawns a blinking marker at
 * the landing spot and routes the fall collider's hits to Callback. FixedUpdate then moves the
 * block until fallTimer runs out, records it in the arena grid and removes the marker. Explode and
 * RemoveBlock set the block's grid cell to Free, and Explode may leave a power-up there.
 */
using UnityEngine;

public class BlockBehavior : MonoBehaviour
{
    public ParticleSystem particles;
    public ArenaManager.PowerUp powerup;

    private GameObject[] pieces;
    private Timer fallTimer;
    public bool isFinishedLanding;
    private Vector3 startPos;
    private Vector3 endPos;
    public GameObject markerObj;
    private GameObject mBlockMarker;
    private GameObject fallCollider;

    public bool isUnbreakable;

    private bool isEnabled = true;

    void Start()
    {
        fallTimer = new Timer(4.0f);
        startPos = transform.position;
        // The landing point keeps x and z and puts y at 0.5, so a spawn at (3, 10, 4) lands at (3,
        // 0.5, 4).
        endPos = new Vector3(startPos.x, 0.5f, startPos.z);
        // Anything within half a unit of its landing point counts as landed, with no marker and no
        // fall collider.
        if (Vector3.Distance(startPos, endPos) < 0.5f)
        {
            gameObject.layer = LayerMask.NameToLayer("Blocks");
            isFinishedLanding = true;
        }
        else
        {
            // The block stays off the Blocks layer while it falls.
            gameObject.layer = LayerMask.NameToLayer("Default");
            mBlockMarker = (GameObject)Instantiate(markerObj);
            mBlockMarker.transform.SetParent(ArenaManager.Instance().blocksRoot, false);
            mBlockMarker.transform.position = endPos;
            mBlockMarker.GetComponentInChildren<BlinkScript>().mBlockParent = this.gameObject;
            fallCollider = transform.FindChild("FallCollider").gameObject;
            TriggerCallback trigger = fallCollider.AddComponent<TriggerCallback>();
            trigger.SetCallback(Callback);
        }
    }

    public void FixedUpdate()
    {
        if (isFinishedLanding)
        {
            return;
        }
        if (fallTimer.Update(Time.deltaTime))
        {
            ArenaManager.Instance().SetGridComponent(transform.position, isUnbreakable ? ArenaManager.GridComponent.BlockUnbreakable : ArenaManager.GridComponent.Block);
            Destroy(mBlockMarker);
            gameObject.layer = LayerMask.NameToLayer("Blocks");
            fallCollider.collider.enabled = false;
            Destroy(fallCollider);
            isFinishedLanding = true;
        }
        // Blends between the start and landing points; with InvRatio 0.75 and Ratio 0.25, a drop
        // from y 10 sits at 7.625.
        transform.position = startPos * fallTimer.InvRatio() + endPos * fallTimer.Ratio();
    }

    public void Explode(bool canDropPowerup = true)
    {
        // A block that is still falling ignores explosions.
        if (!isFinishedLanding)
        {
            return;
        }
        particles.transform.position = transform.position;
        particles.Emit(20);
        collider.enabled = false;
        // The cell is freed first, so that a dropped power-up's cell reads as one.
        RemoveBlock();

        if (canDropPowerup && ArenaManager.Instance().powerupDict.ContainsKey(powerup))
        {
            GameObject powerupObj = (GameObject)Instantiate(ArenaManager.Instance().powerupDict[powerup]);
            powerupObj.transform.SetParent(ArenaManager.Instance().powerupsRoot, false);
            powerupObj.transform.position = transform.position;
            ArenaManager.Instance().SetGridComponent(transform.position, ArenaManager.GridComponent.PowerUp);
        }
    }

    public void RemoveBlock()
    {
        ArenaManager.Instance().SetGridComponent(transform.position, ArenaManager.GridComponent.Free);
        Destroy(gameObject);
    }

    public bool IsEnabled()
    {
        return isEnabled;
    }

    /// <summary>
    /// Anything the falling block touches is crushed. A block it hits is exploded with no power-up
    /// drop.
    /// </summary>
    public bool Callback(TriggerCallback callback, Collider collider)
    {
        PlayerController player = collider.gameObject.GetComponent<PlayerController>();
        if (player != null)
        {
            player.Kill(Vector3.zero);
        }

        BombBehaviour bomb = collider.gameObject.GetComponent<BombBehaviour>();
        if(bomb != null)
        {
            bomb.Explode();
        }

        PowerUpBehavior powerup = collider.gameObject.GetComponent<PowerUpBehavior>();
        if(powerup != null)
        {
            powerup.RemovePowerUp();
        }

        BlockBehavior block = collider.gameObject.GetComponent<BlockBehavior>();
        if (block != null)
        {
            block.Explode(false);
        }

        // The hits above may have set this cell to Free, so an unbreakable block marks it again.
        if (isUnbreakable)
        {
            ArenaManager.Instance().SetGridComponent(transform.position, ArenaManager.GridComponent.BlockUnbreakable);
        }

        return true;
    }
}
