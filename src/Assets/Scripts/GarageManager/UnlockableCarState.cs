/*
 * Per-car unlock data for a garage list entry; Start sets isUnlocked from the kid's saved flag at
 * carIndex.
 */
using UnityEngine;

public class UnlockableCarState : MonoBehaviour
{
    private const int NUMBER_OF_CARS = 13;
    public bool isUnlocked;
    public int carIndex;
    public int carPrice;

    public GameObject priceTab;
    public GameObject priceCoin;
    public GameObject text;
    public GameObject uiLock;
    public GameObject carPrefab;
    public Animator animator;
    public ParticleSystem coinFountain;

    private void Start()
    {
        animator = GetComponentInChildren<Animator>();

        // Only carIndex values 0 to 12 match, and the loop can set isUnlocked but never clear it.
        for (int i = 0; i < NUMBER_OF_CARS; i++)
            if (i == carIndex)
                if (AccountManager.Instance.CurrentKid.state.unlockedCars[i])
                    isUnlocked = true;
    }

    private void Update()
    {
    }
}
