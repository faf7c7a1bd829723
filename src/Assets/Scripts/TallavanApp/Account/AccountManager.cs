/*
 * Keeps the user's settings, account token and kids as one UserData object, serialized to XML
 * under one PlayerPrefs key and rewritten whole on each save. The component is a persistent
 * singleton: both Instance and Awake call Init, which loads only while user is still null. Setters
 * for settings, account and current kid save at once; most kid-list edits do not, and leave saving
 * to the caller. Each kid's FlagUpdate marks changes not yet sent to the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

// Keeps the user data and the kids in PlayerPrefs, across scenes; there is always at least one kid.
public class AccountManager : MonoBehaviour
{
    public const string PREFS_KEY = "UserData";
    public const string DEFAULT_KID_NAME = "Kid";

    public UserData user;
    public bool forceUserUpdate;
    public bool isBonusLevelUI;

    private static AccountManager instance;
    private KidData currentKid;

    public static AccountManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<AccountManager>();
                if (instance == null)
                    instance = new GameObject("AccountManager").AddComponent<AccountManager>();
                // Init runs here too because a component found in the scene may not have had its
                // Awake yet. The null check on user makes a second call do nothing.
                instance.Init();
            }
            return instance;
        }
    }

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        Init();
    }

    private void Init()
    {
        if (user != null)
            return;
        DontDestroyOnLoad(gameObject);
        Load();
    }

    #region KIDS
    public KidData CurrentKid
    {
        get { return currentKid; }
        set
        {
            currentKid = value;
            // The value must not be null. Its id is stored so that Load can restore the same kid.
            user.currentKidId = value.id;
            SaveUserData();
        }
    }

    public List<KidData> ListKids(bool pIncludeDeleted)
    {
        if (pIncludeDeleted)
            return new List<KidData>(user.kids);
        // Both branches return new lists, so callers can change them without touching user.kids.
        return user.kids.FindAll(k => k.FlagUpdate != KidFlagUpdate.STATE_DELETE);
    }

    public KidData CreateLocalKid(string pName, string pAvatar)
    {
        // The id is a new GUID written as 32 hex digits. The kid starts with STATE_NONE and a
        // fresh state, and nothing is saved here.
        KidData kid = new KidData { id = Guid.NewGuid().ToString("N"), firstname = pName };
        user.kids.Add(kid);
        return kid;
    }

    public void RenameKid(string pOldName, string pNewName)
    {
        KidData kid = ListKids(false).Find(k => k.firstname == pOldName);
        if (kid == null)
            return;
        kid.firstname = pNewName;
        // A kid flagged STATE_CREATE keeps that flag, so a renamed kid that is not yet on the
        // server is still sent as a creation.
        if (kid.FlagUpdate == KidFlagUpdate.STATE_NONE)
            kid.FlagUpdate = KidFlagUpdate.STATE_UPDATE;
    }

    public void SetCurrentKidFirstNonDelete()
    {
        EnsureOneKid();
        CurrentKid = ListKids(false)[0];
    }

    // Drops kids that the server no longer holds, once their changes are sent.
    public void RemoveKid(KidData pKid)
    {
        user.kids.Remove(pKid);
        if (pKid == currentKid)
            SetCurrentKidFirstNonDelete();
    }

    // Takes the account's kids from the server, when an update of the user was asked for;
    // kids with changes not sent yet stay as they are here.
    public void UpdateKidsFromServer(List<KidData> pServerKids)
    {
        if (!forceUserUpdate)
            return;
        forceUserUpdate = false;

        // Example: local kids are A (STATE_NONE), B (STATE_CREATE) and C (STATE_NONE), and the
        // server holds A and D. C is dropped, B is kept, A takes the server's name and state, and
        // D is added.
        user.kids.RemoveAll(k => k.FlagUpdate == KidFlagUpdate.STATE_NONE && pServerKids.Find(s => s.id == k.id) == null);
        foreach (KidData serverKid in pServerKids)
        {
            KidData local = user.kids.Find(k => k.id == serverKid.id);
            if (local == null)
            {
                user.kids.Add(serverKid);
            }
            else if (local.FlagUpdate == KidFlagUpdate.STATE_NONE)
            {
                local.firstname = serverKid.firstname;
                local.state = serverKid.state;
            }
        }

        EnsureOneKid();
        // The previous current kid stays current if it is still listed and not deleted; otherwise
        // the first remaining kid is taken. The setter then saves.
        CurrentKid = ListKids(false).Find(k => k.id == user.currentKidId) ?? ListKids(false)[0];
    }

    private void EnsureOneKid()
    {
        if (ListKids(false).Count == 0)
            CreateLocalKid(DEFAULT_KID_NAME, null);
    }
    #endregion KIDS

    #region USER
    public void SaveUserData()
    {
        PlayerPrefs.SetString(PREFS_KEY, ToXml(user));
        PlayerPrefs.Save();
    }

    private void Load()
    {
        string xml = PlayerPrefs.GetString(PREFS_KEY, string.Empty);
        // A missing key gives an empty string, and unreadable XML gives null from FromXml. Both
        // cases end with a fresh UserData, and the id written back below is saved only with the
        // next SaveUserData.
        user = xml == string.Empty ? null : FromXml<UserData>(xml);
        if (user == null)
            user = new UserData();

        EnsureOneKid();
        currentKid = ListKids(false).Find(k => k.id == user.currentKidId) ?? ListKids(false)[0];
        user.currentKidId = currentKid.id;
    }

    public bool InApp()
    {
        return user.inApp;
    }

    public void SetInApp(bool pValue)
    {
        user.inApp = pValue;
        SaveUserData();
    }

    public bool HasPurchasedCompleteVersion
    {
        get { return InApp(); }
    }

    public bool HasSeenRateUsPopup
    {
        get { return user.hasSeenRateUsPopup; }
        set
        {
            user.hasSeenRateUsPopup = value;
            SaveUserData();
        }
    }

    public string Language()
    {
        return user.language;
    }

    public void SetLanguage(string pLanguageCode)
    {
        user.language = pLanguageCode;
        SaveUserData();
    }
    #endregion USER

    #region ACCOUNT
    public bool IsConnected()
    {
        return !string.IsNullOrEmpty(user.token);
    }

    public string GetEmailAccount()
    {
        return user.email;
    }

    public string TokenAccount()
    {
        return user.token;
    }

    public void SetAccount(string pEmail, string pToken)
    {
        user.email = pEmail;
        user.token = pToken;
        SaveUserData();
    }

    public void LogOut()
    {
        user.email = string.Empty;
        // Only the account is cleared; the kids and settings stay on the device.
        user.token = string.Empty;
        SaveUserData();
    }
    #endregion ACCOUNT

    #region XML
    public static string ToXml<T>(T pData)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(T));
        using (StringWriter text = new StringWriter())
        {
            // The XML declaration is left out, so the text can be embedded as a plain string, as
            // EncodeJSON does for kid states.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                serializer.Serialize(writer, pData);
            return text.ToString();
        }
    }

    public static T FromXml<T>(string pXml) where T : class
    {
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(pXml))
                return serializer.Deserialize(reader) as T;
        }
        catch (InvalidOperationException e)
        {
            Debug.Log("AccountManager: unreadable data: " + e.Message);
            return null;
        }
    }
    #endregion XML
}
