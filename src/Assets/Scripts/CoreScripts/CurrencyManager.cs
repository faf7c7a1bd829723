/*
 * Gives coins to the current kid. Instance reuses any CurrencyManager already in the scene, or
 * else creates one that survives scene loads. AddCurrency writes straight into the kid's state
 * held by AccountManager.
 */
using UnityEngine;

// The current kid's coins.
public class CurrencyManager : MonoBehaviour
{
    private static CurrencyManager instance;

    public static CurrencyManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<CurrencyManager>();
                if (instance == null)
                {
                    instance = new GameObject("CurrencyManager").AddComponent<CurrencyManager>();
                    DontDestroyOnLoad(instance.gameObject);
                }
            }
            return instance;
        }
    }

    public void AddCurrency(int amount)
    {
        // A negative amount subtracts. The whole user data is saved after each change, not only
        // the coins.
        AccountManager.Instance.CurrentKid.state.currency += amount;
        AccountManager.Instance.SaveUserData();
    }
}
