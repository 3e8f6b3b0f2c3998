using UnityEngine;

/// <summary>
/// Blinks the marker of the cell that a falling block will land on, faster as the block comes down.
/// </summary>
public class BlinkScript : MonoBehaviour
{
    public GameObject mBlockParent;
    private float phase;

    void Update()
    {
        if (mBlockParent == null || renderer == null)
        {
            return;
        }
        phase += Time.deltaTime * (1 + 10f / (1 + mBlockParent.transform.position.y));
        renderer.enabled = ((int)(phase * 2)) % 2 == 0;
    }
}
