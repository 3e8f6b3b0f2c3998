using UnityEngine;

/// <summary>
/// Sells characters through the app store; a character is owned once its purchase is paid.
/// </summary>
public class ShopManager : MonoBehaviour
{
    public void BuyCharacter(EntityLibrary.CharacterType type)
    {
        IBDLog.Log("BuyCharacter:" + type, true);
        AppStore.Purchase("character." + type, paid =>
        {
            if (paid)
            {
                Singleton<PersistenceManager>.Instance.State.SetCharacterOwned(type);
            }
            else
            {
                IBDLog.Log("Purchase not paid: " + type, false);
            }
        });
    }
}
