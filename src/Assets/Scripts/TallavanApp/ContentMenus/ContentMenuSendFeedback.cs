/*
 * Feedback form. SendFeedback checks the email with a regex and the message for emptiness, then
 * either sends a JSON request through RequestManager or plays a timed error badge. The JSON
 * carries the account token, email, optional phone, message and a client description of app,
 * version, device and current kid. On success the fields are cleared and the form fades into the
 * sent panel; OnEnable restores the form each time it is shown. currentErrorObject is shared by
 * SendFeedback and Error and allows one error badge at a time.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Text.RegularExpressions;

/// <summary>
/// Content menu send feedback.
/// </summary>
public class ContentMenuSendFeedback : AbstractSpecificContentMenu
{
    public UIFade panSend;
    public UIFade panSent;
    public UISlide btnSend;
    public InputField txtEmail;
    public InputField txtPhone;
    public InputField txtFeedback;
    public GameObject imgCoordError;
    public GameObject imgFeedbackError;
    /// <summary>
    /// Non-null while Error runs. SendFeedback starts an error only when it is null, so presses
    /// during the roughly four-second animation are ignored.
    /// </summary>
    private GameObject currentErrorObject;

    void Start()
    {
    	base.Start();
        this.imgCoordError.SetActive(false);
        this.imgFeedbackError.SetActive(false);
    }

    void OnEnable()
    {
        this.btnSend.gameObject.SetActive(true);
        this.btnSend.SlideIn();
        this.panSend.gameObject.SetActive(true);
        this.panSend.GetComponent<CanvasGroup>().alpha = 1.0f;
        this.imgCoordError.SetActive(false);
        this.imgFeedbackError.SetActive(false);
        // Coroutines stop when the object is disabled, so an Error cut short would leave this set
        // and block later errors; resetting it here clears that.
        this.currentErrorObject = null;
        // Prefilled only when the field is empty and an account is connected, so text already
        // typed survives re-opening.
        if (txtEmail.text==string.Empty && AccountManager.Instance.IsConnected())
        {
            txtEmail.text = AccountManager.Instance.GetEmailAccount();
        }
        this.panSent.gameObject.SetActive(false);
    }

    public override void SetVisibility(bool pIsShown)
    {
        base.SetVisibility(pIsShown);
    }

    public void SendFeedback()
    {
    	// The email is checked first, so an invalid email with an empty message shows only the
    	// coordinates error.
    	if (this.IsMailValid(this.txtEmail.text))
        {
	        if (this.txtFeedback.text != string.Empty)
	            this.SendRequest(this.txtEmail.text, this.txtFeedback.text);
	        else
	        {
	        	if (this.currentErrorObject == null)
	        	{
		            this.currentErrorObject = this.imgFeedbackError;
		            this.StartCoroutine("Error");
		        }
	        }
		}
		else
		{
        	if (this.currentErrorObject == null)
        	{
	            this.currentErrorObject = this.imgCoordError;
	            this.StartCoroutine("Error");
	        }
		}
    }
    
    private void SendRequest(string email, string message)
    {
        Debug.Log("Sending Feedback Request...");

        string json = this.CreateFeedbackJSON(email, message);
        Debug.Log("FeedbackJSON created.");

        // Completes asynchronously, with RequestCompleted as the callback.
        RequestManager.Instance.RequestFeedback(json, this.RequestCompleted);
    }

    public void RequestCompleted(ResponseRequest response)
    {
        Debug.Log("Request Completed.");

        // On failure only an unauthorized error is logged; nothing is shown and the form stays as
        // it is.
        if (!response.SuccessRequest())
        {
            // Validate unauthorized exception.
            try
            {
                CheckErrorResponse.CheckUnauthorizedException(response.Error());
            }
            catch (UnauthorizedAccessException ex)
            {
                Debug.Log("Feedback: ScriptConnectWithEmail => Enter : " + ex.Message);
            }
        }
        else
        {
            Debug.Log("Request Succeeded.");

            this.StartCoroutine(this.SuccessRoutine());
        }
    }

    private string CreateFeedbackJSON(string email, string message)
    {
        string token = AccountManager.Instance.TokenAccount();

        string phone = txtPhone.text;
        // An empty phone is sent as null.
        if (phone.Length == 0)
            phone = null;

        // Newline-separated lines: Game, Version, and Device (device name, model and operating
        // system joined by spaces). A Kid line with the first name and id is appended when a
        // current kid exists.
        string client = "Game: " + AppSettings.appName + 
            "\nVersion:" + GoogleAnalyticsV3.instance.bundleVersion + 
            "\nDevice: " + SystemInfo.deviceName + " " + SystemInfo.deviceModel + " " + SystemInfo.operatingSystem ;
        
        // User kid.
        KidData kid = AccountManager.Instance.CurrentKid;
        if (kid != null)        
        {
            client += ("\nKid: " + kid.firstname + " " + kid.id);
        }
        
        string json = EncodeJSON.CreateParam_FeedBackJSON(token, email, phone, message, client);
        
        return json;
    }

    private IEnumerator SuccessRoutine()
    {
        this.txtEmail.text = string.Empty;
        this.txtPhone.text = string.Empty;
        this.txtFeedback.text = string.Empty;
        // Timeline: the button slides out; after 0.3 s the form fades out over 0.4 s; 0.6 s after
        // that the sent panel fades in.
        this.btnSend.SlideOut();
        yield return new WaitForSeconds(0.3f);
        this.panSend.FadeOut(0.4f);
        yield return new WaitForSeconds(0.6f);
        this.panSent.FadeIn(0.4f, 1f);
    }

    /// <summary>
    /// Scales the badge from 0 to full size over 0.4 s, holds 2 s, shrinks it over 1 s, waits 1 s
    /// and hides it. It then releases currentErrorObject for the next error.
    /// </summary>
    private IEnumerator Error()
    {
        SoundManager.Instance.PlaySoundSuccess(false);
        this.currentErrorObject.SetActive(true);
        this.currentErrorObject.transform.localScale = Vector3.zero;
        iTween.ScaleTo(this.currentErrorObject, new Vector3(1, 1, 1), 0.4f);        
        yield return new WaitForSeconds(2);
        iTween.ScaleTo(this.currentErrorObject, new Vector3(0, 0, 0), 1.0f);        
        yield return new WaitForSeconds(1);
        this.currentErrorObject.SetActive(false);
        this.currentErrorObject = null;
    }

    /// <summary>
    /// Determines if email address is valid
    /// </summary>
    private bool IsMailValid(string pEmailAdress)
    {
        // Case-insensitive. The local part is either quoted, or starts and ends with a letter or
        // digit with no two dots in a row. The domain is either a bracketed four-number address or
        // dotted labels ending in a 2 to 17 character label.
        return Regex.IsMatch(pEmailAdress, @"^(?(\"")(\""[^\""]+?\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9]{2,17}))$", RegexOptions.IgnoreCase);
    }
}
