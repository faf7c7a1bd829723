/*
 * A popup that asks for the product of two random one-digit numbers, typed digit by digit, and
 * calls a success callback when the answer is right. Show picks the numbers, clears both answer
 * slots and scales the popup in. EnterAnswer fills the slots in order and validates after the
 * second digit. Success blinks a check image three times, hides the popup and calls the observer;
 * Error shows an error image for a second and then clears the slots.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MenuEquation : MonoBehaviour {
	public Text txtNumber1;
	public Text txtNumber2;
	public Text txtAnswer1;
	public Text txtAnswer2;

	public GameObject imgSuccess;
	public GameObject imgError;
	public GameObject popup;
	public UIFade clickOutZone;

	private int number1;
	private int number2;
	private string answer;

	/// <summary>
	/// Slot the next digit fills: 0 for the first, 1 for the second, 2 once both are full, after
	/// which digits are ignored until Error or Show resets it.
	/// </summary>
	private int cursor = 0;

	private bool isShown = false;

	public delegate void StatusUpdateSuccess();
	public event StatusUpdateSuccess OnSuccess;

	/// <summary>
	/// Assigns rather than adds, so any earlier observer is replaced.
	/// </summary>
	public void SetSuccessObserver(StatusUpdateSuccess methode)
	{
		OnSuccess = methode;
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Escape) && this.gameObject.activeInHierarchy)
		{
			Hide ();
		}
	}

	public void EnterAnswer (int pNumber) {
		if(cursor == 0)
		{
			txtAnswer1.text = pNumber.ToString();
			cursor++;
		}
		else if(cursor == 1)
		{
			txtAnswer2.text = pNumber.ToString();
			cursor++;
			Validate();
		}
	}

	void Validate()
	{
		// Compares the concatenated digits as text, so the answer must have two digits; Show keeps
		// every product between 15 and 36.
		if(txtAnswer1.text+txtAnswer2.text == answer)
		{
			StartCoroutine(Success());
		}
		else
		{
			StartCoroutine(Error());
		}
	}

	IEnumerator Success()
	{
		SoundManager.Instance.PlaySoundSuccess(true);

		int compteur = 0;

		while(compteur < 3)
		{
			imgSuccess.SetActive(true);
			yield return new WaitForSeconds(0.2f);
			imgSuccess.SetActive(false);
			yield return new WaitForSeconds(0.2f);
			compteur++;
		}

		// Hides before notifying, so the callback runs with isShown already false.
		Hide ();

		if (OnSuccess != null)
		{
			OnSuccess();
		}
	}

	IEnumerator Error()
	{
		SoundManager.Instance.PlaySoundSuccess(false);

		imgError.SetActive(true);

		yield return new WaitForSeconds(1f);

		txtAnswer1.text = string.Empty;
		txtAnswer2.text = string.Empty;
		// Resetting only after the delay means digits typed during the error display are ignored.
		cursor = 0;
		imgError.SetActive(false);
	}

	public void Show (StatusUpdateSuccess pCallback) {
		SetSuccessObserver (pCallback);

		this.gameObject.SetActive(true);
		imgSuccess.SetActive (false);
		imgError.SetActive (false);
		cursor = 0;

		number1 = -1;
		number2 = -1;
		// Re-rolls until the sum is at most 12 and the product at least 15. Starting at -1 and -1
		// gives a product of 1, so the loop always runs. For example, 4 and 5 pass (sum 9, product
		// 20), while 2 and 7 fail (product 14).
		while (number1 + number2 > 12 || number1 * number2 <= 14) {
			number1 = Random.Range (1, 10);
			number2 = Random.Range (1, 10);
		}
		answer = (number1 * number2).ToString ();

		txtNumber1.text = number1.ToString();
		txtNumber2.text = number2.ToString();

		txtAnswer1.text = string.Empty;
		txtAnswer2.text = string.Empty;

		isShown = true;

		iTween.ScaleTo(popup, new Vector3(1f, 1f, 1f), 0.5f);
		clickOutZone.FadeIn ();
	}

	/// <summary>
	/// Scales the popup to zero and fades the click-out zone, but leaves this object active.
	/// </summary>
	public void Hide () {
		isShown = false;
		iTween.ScaleTo(popup, new Vector3(0f, 0f, 0f), 0.5f);
		clickOutZone.FadeOut ();
	}

	public bool IsShown()
	{
		return isShown;
	}
}
