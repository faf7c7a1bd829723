/*
 * A MonoBehaviour singleton that survives scene loads and posts JSON tasks to
 * AppSettings.serverHost plus "api/" through WWW coroutines, handing the resulting ResponseRequest
 * to the caller. Every network exchange goes through Send, and every public method replies through
 * Answer, so a null callback is allowed. Fetch replaces the account's kids with the server's copy
 * when the server returns a "kids" field. Chain first posts the kids that have a local FlagUpdate.
 * For each kid left unchanged since it was sent, it clears the flag or removes the kid, saves, and
 * then may log out or fetch. Fetch and chain requests made without a connected account are
 * answered synchronously, before the method returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// Sends the game's tasks to the LearnApps server; every request ends in its callback (when given).
public class RequestManager : MonoBehaviour
{
    public const string API_PATH = "api/";

    private static RequestManager instance;

    public static RequestManager Instance
    {
        get
        {
            if (instance == null)
            {
                // If no instance is set, an existing component in the scene is reused before a new
                // GameObject is created, and the one chosen is kept across scene loads.
                instance = FindObjectOfType<RequestManager>();
                if (instance == null)
                    instance = new GameObject("RequestManager").AddComponent<RequestManager>();
                DontDestroyOnLoad(instance.gameObject);
            }
            return instance;
        }
    }

    void Awake()
    {
        // When a second copy wakes, its whole GameObject is destroyed, so the first instance stays
        // the only one.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // Takes the account's kids from the server. Without an account, answers at once.
    public void RequestFetch(Action<ResponseRequest> pCallback)
    {
        AccountManager account = AccountManager.Instance;
        Debug.Log("RequestManager: fetch, connected " + account.IsConnected());
        if (!account.IsConnected())
        {
            Answer(pCallback, new ResponseRequest(TypeTask.TASK_FETCH, true, null, null));
            return;
        }
        StartCoroutine(Fetch(account.TokenAccount(), pCallback));
    }

    // Sends the kids changed here (FlagUpdate set), then fetches or logs out as pType says.
    // Without an account, answers at once and the changes stay flagged.
    public void RequestChain(Action<ResponseRequest> pCallback, RequestChainType pType)
    {
        AccountManager account = AccountManager.Instance;
        if (!account.IsConnected())
        {
            Answer(pCallback, new ResponseRequest(TypeTask.TASK_CHAIN, true, null, null));
            return;
        }
        string token = account.TokenAccount();
        // Snapshots are taken now, before the coroutine yields, so that edits made while the
        // request is in flight show up as a changed string later.
        List<KidData> kids = account.ListKids(true).FindAll(k => k.FlagUpdate != KidFlagUpdate.STATE_NONE);
        List<string> sentKids = kids.ConvertAll(Snapshot);
        StartCoroutine(Chain(token, kids, sentKids, EncodeJSON.CreateParam_ChainJSON(token, kids), pType, pCallback));
    }

    // Answers the account's token in its data ("token") when the e-mail and password are right.
    public void RequestLogin(string pEmail, string pPassword, Action<ResponseRequest> pCallback)
    {
        StartCoroutine(Send(TypeTask.TASK_LOGIN, EncodeJSON.CreateParam_LoginJSON(pEmail, pPassword), pResponse => Answer(pCallback, pResponse)));
    }

    public void RequestFeedback(string pJson, Action<ResponseRequest> pCallback)
    {
        StartCoroutine(Send(TypeTask.TASK_SUPPORT, pJson, pResponse => Answer(pCallback, pResponse)));
    }

    private IEnumerator Fetch(string pToken, Action<ResponseRequest> pCallback)
    {
        ResponseRequest response = null;
        // Send calls its callback at its end, so response is set once this yield returns.
        yield return StartCoroutine(Send(TypeTask.TASK_FETCH, EncodeJSON.CreateParam_FetchJSON(pToken), pResponse => response = pResponse));

        if (response.SuccessRequest() && response.Data().HasField("kids"))
            AccountManager.Instance.UpdateKidsFromServer(ReadKids(response.Data()["kids"]));

        Answer(pCallback, response);
    }

    private IEnumerator Chain(string pToken, List<KidData> pKids, List<string> pSentKids, string pJson, RequestChainType pType, Action<ResponseRequest> pCallback)
    {
        ResponseRequest response = new ResponseRequest(TypeTask.TASK_CHAIN, true, null, null);
        // With no flagged kids, nothing is posted and response keeps its constructed value, so the
        // logout or fetch step still runs.
        if (pKids.Count > 0)
        {
            yield return StartCoroutine(Send(TypeTask.TASK_CHAIN, pJson, pResponse => response = pResponse));

            if (response.SuccessRequest())
            {
                AccountManager account = AccountManager.Instance;
                for (int i = 0; i < pKids.Count; i++)
                {
                    // A kid changed again while the request was away stays flagged.
                    if (Snapshot(pKids[i]) != pSentKids[i])
                        continue;
                    // A delete that the server has acknowledged is applied locally; any other
                    // acknowledged kid just loses its flag.
                    if (pKids[i].FlagUpdate == KidFlagUpdate.STATE_DELETE)
                        account.RemoveKid(pKids[i]);
                    else
                        pKids[i].FlagUpdate = KidFlagUpdate.STATE_NONE;
                }
                account.SaveUserData();
            }
        }

        ResponseRequest next = null;
        // A logout is sent even when the chain post failed, but a fetch runs only after a
        // successful chain and while the account is still connected.
        if (pType == RequestChainType.ChainAndLogOut)
        {
            yield return StartCoroutine(Send(TypeTask.TASK_LOGOUT, EncodeJSON.CreateParam_LogOutJSON(pToken), pResponse => next = pResponse));
        }
        else if (pType == RequestChainType.ChainAndFetch && response.SuccessRequest())
        {
            if (AccountManager.Instance.IsConnected())
                yield return StartCoroutine(Fetch(AccountManager.Instance.TokenAccount(), pResponse => next = pResponse));
        }

        // If the chain fails and the logout succeeds, the caller gets the chain failure. If the
        // chain succeeds and the fetch fails, the caller gets the fetch response. When no
        // follow-up ran, next is null and the chain response is returned.
        Answer(pCallback, next != null && response.SuccessRequest() ? next : response);
    }

    private IEnumerator Send(TypeTask pTask, string pJson, Action<ResponseRequest> pDone)
    {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Content-Type", "application/json");
        WWW www = new WWW(AppSettings.serverHost + API_PATH, Encoding.UTF8.GetBytes(pJson), headers);
        yield return www;

        // The response is read from www before Dispose clears it.
        ResponseRequest response = ResponseRequest.FromWWW(pTask, www);
        www.Dispose();
        if (!response.SuccessRequest())
            Debug.Log("RequestManager: " + pTask + " failed: " + response.Error());
        pDone(response);
    }

    // A kid as it was sent: its flag, name and state.
    private static string Snapshot(KidData pKid)
    {
        // The enum name, the first name and the state XML are joined into one string. Two equal
        // strings mean none of those three fields changed.
        return pKid.FlagUpdate + pKid.firstname + AccountManager.ToXml(pKid.state);
    }

    private static List<KidData> ReadKids(JSONObject pKids)
    {
        List<KidData> kids = new List<KidData>();
        // A null or non-list "kids" value yields an empty list, which is still passed to
        // UpdateKidsFromServer.
        if (pKids == null || pKids.list == null)
            return kids;

        foreach (JSONObject jsonKid in pKids.list)
        {
            KidData kid = new KidData();
            kid.id = jsonKid["id"].str;
            kid.firstname = jsonKid["firstname"].str;
            // A missing state, or a null from FromXml, falls back to a fresh KidState, so
            // kid.state is never null.
            KidState state = jsonKid.HasField("state") ? AccountManager.FromXml<KidState>(jsonKid["state"].str ?? string.Empty) : null;
            kid.state = state ?? new KidState();
            kids.Add(kid);
        }
        return kids;
    }

    private static void Answer(Action<ResponseRequest> pCallback, ResponseRequest pResponse)
    {
        if (pCallback != null)
            pCallback(pResponse);
    }
}
