/*
 * Runs the coin reward sequence on the victory screen. Start awards amountOfStars through
 * CurrencyManager and shows greyed coins for stars already received, so both counts must be set
 * before Start runs. TriggerCoinSpawn then adds one new coin per star to the coins list.
 * TriggerCoinAnimation flies the coins already in that list to the counter, so it does nothing
 * until spawning has begun.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VictoryScreen : MonoBehaviour {

	public GameObject incomeGO;
	public GameObject coinContainerGO;
	public GameObject coinPrefab;
	public GameObject flyingCoinPrefab;
	public Transform canvasTransform;

	public AudioClip coinSound;
	public AudioClip coinGainSound;

	public ParticleSystem coinCounterParticles;
	public Transform coinCounter;
	public Text coinCounterText;
	int currentCoins;
	int totalCoins;
	public ParticleSystem fireWorsPartSysL, fireWorsPartSysR, confettisPartSys;

	[HideInInspector]
	public int amountOfStars;
	[HideInInspector]
	public int amountOfReceivedStars;
	readonly Color greyedOutColor = new Color(0.5f, 0.5f, 0.5f, 1);
	List<Transform> coins = new List<Transform>();

	// Use this for initialization
	void Start () {
			// This value is read before AddCurrency runs below. AddCoins re-reads the same field
			// once the flying coins land.
			coinCounterText.text = AccountManager.Instance.CurrentKid.state.currency.ToString(); //Set current coin ammount
		if (amountOfReceivedStars > 0) { //Creates greyed out coins for reaceived stars
			for (int i = 0; i < amountOfReceivedStars; i++) {
				GameObject coin = Instantiate (coinPrefab, coinContainerGO.transform);
				coin.GetComponent<Image> ().color = greyedOutColor;
			}
			
		}
		Debug.Log (amountOfStars + " amount of coins");
		 CurrencyManager.Instance.AddCurrency(amountOfStars); //Gives coins
	}

	public void TriggerCoinAnimation()
	{
		// Coins still being spawned when this is called are left out, since only coins already in
		// the list fly.
		if (coins.Count > 0) {
			SoundManager.Instance.PlaySound (coinGainSound); //Plays sound
			for (int i = 0; i < coins.Count; i++)
				coins[i].GetComponent<Image> ().color = greyedOutColor; //Paints new coins grey
			iTween.PunchScale (incomeGO, new Vector3 (0.5f, 0.5f, 0.5f), 0.5f);
			StartCoroutine (AnimateCoins());
		}
	}

	private IEnumerator AnimateCoins()
	{
		for (int i = 0; i < coins.Count; i++) {
			var flyingCoin = Instantiate (flyingCoinPrefab, canvasTransform);
			Destroy (flyingCoin, 2);
			Vector3 startPos = coins [i].position;
			flyingCoin.transform.position = startPos;

			var targetPosition = coinCounter.position;
			Vector3 direction = targetPosition - startPos;
			Vector3 middlePoint = (targetPosition + startPos) / 2;
			Vector3 directionNormalized = direction.normalized;
			// Swapping x and y with one sign change gives a vector at a right angle in the xy
			// plane. The path bends through the midpoint pushed 3 to 5 units along that vector,
			// because the integer Range excludes 6. Example: start (0,0,0), target (4,0,0) and
			// offset 4 give the waypoint (2,-4,0).
			Vector3 perpendicularDirection =new Vector3(directionNormalized.y,-directionNormalized.x, directionNormalized.z).normalized;

			iTween.MoveTo (flyingCoin, iTween.Hash ("path", new[] { middlePoint + (perpendicularDirection * UnityEngine.Random.Range (3, 6)), targetPosition }, "time", 1.5f, "easeType", iTween.EaseType.linear));
		}

		// Waits out the 1.5-second flight before updating the counter; each flying coin is
		// destroyed after 2 seconds.
		yield return Yielders.Get(1.5f);
		SoundManager.Instance.PlaySound (coinSound);
		AddCoins ();
		coinCounterParticles.Play ();
		iTween.PunchScale (coinCounter.gameObject, new Vector3 (0.5f, 0.5f, 0.5f), 1f);
	}
		
	public void TriggerCoinSpawn()
	{
		StartCoroutine(AnimateCoinSpawn());
	}

	IEnumerator AnimateCoinSpawn()
	{
		if (amountOfStars > 0) { //Now spawns new stars
			for (var i = 0; i < amountOfStars; i++) {
				var coin = Instantiate (coinPrefab, coinContainerGO.transform);
				coins.Add (coin.transform);
				iTween.PunchScale (coin, new Vector3(1,1,1), 1f);
				yield return Yielders.Get(0.25f);
			}
		}
	}

	void AddCoins()
	{
		coinCounterText.text = AccountManager.Instance.CurrentKid.state.currency.ToString();
	}
}
