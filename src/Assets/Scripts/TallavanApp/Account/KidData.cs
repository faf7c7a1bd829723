/*
 * Holds the data serialized with the user. KidData is one kid: its id, name, pending-change flag,
 * and game progress in KidState. UserData is the whole per-device record that AccountManager
 * stores as XML. All fields are public and have defaults, which XmlSerializer writes and reads.
 */
using System.Collections.Generic;

// One child playing on this device (or on the account), with the progress of the game.
public class KidData
{
    public string id;
    public string firstname;
    public KidFlagUpdate FlagUpdate = KidFlagUpdate.STATE_NONE;
    public KidState state = new KidState();

    /// <summary>
    /// A read-only property, so XmlSerializer does not write it; only firstname is stored.
    /// </summary>
    public string FirstName
    {
        get { return firstname; }
    }
}

public class KidState
{
    public const int NB_CARS = 13;
    public const int NB_BONUS_RACES = 10;
    public const int NB_TRACK_LEVELS = 65;
    public const int NB_COMPETITION_LEVELS = 20;
    public const int NB_STARS = 4;

    public int currency;
    public int lastUnlockedTrackLevel = 1;
    public int lastPlayedTrackLevel = 1;
    public int lastUnlockedCompetitionLevel = 1;
    public int lastPlayedCompetitionLevel = 1;
    public string savedCarModel = string.Empty;
    public float colorR = 1f;
    public float colorG = 1f;
    public float colorB = 1f;
    public bool[] unlockedCars = new bool[NB_CARS];
    public bool[] unlockedBonusRaces = new bool[NB_BONUS_RACES];
    /// <summary>
    /// One bool array of NB_STARS per level: levelsCompletionStars has 65 arrays of 4, and
    /// competitionCompletionStars has 20 arrays of 4.
    /// </summary>
    public bool[][] levelsCompletionStars = NewStars(NB_TRACK_LEVELS);
    public bool[][] competitionCompletionStars = NewStars(NB_COMPETITION_LEVELS);
    public bool alreadyPlayedBonusRace;

    private static bool[][] NewStars(int pNbLevels)
    {
        bool[][] stars = new bool[pNbLevels][];
        for (int i = 0; i < pNbLevels; i++)
            stars[i] = new bool[NB_STARS];
        return stars;
    }
}

// What is kept for the user of this device: settings, the account, the kids.
public class UserData
{
    public bool sound = true;
    public int nbTimesEnteredDashboard;
    public bool inApp;
    public bool hasSeenRateUsPopup;
    public string language = "en";
    public string email = string.Empty;
    public string token = string.Empty;
    /// <summary>
    /// Null until AccountManager loads the data and sets it to the current kid's id.
    /// </summary>
    public string currentKidId;
    public List<KidData> kids = new List<KidData>();
}
