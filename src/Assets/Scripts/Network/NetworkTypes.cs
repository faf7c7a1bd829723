/// <summary>
/// Enums for the network layer: target environment, per-kid send and update states, how a request
/// chain ends, numeric task ids and HTTP read progress. TypeTask values are explicit and skip 9 and
/// 10, so integers cast to it must match these numbers.
/// </summary>
public enum Environments
{
	STAGING = 0,
	BETA = 1,
	PROD = 2
}

public enum KidFlagSend
{
	STATE_NONE = 0,
	STATE_SEND = 1,
	STATE_RECEIVE = 2
}

public enum KidFlagUpdate
{
	STATE_NONE = 0,
	STATE_CREATE = 1,
	STATE_DELETE = 2,
	STATE_UPDATE = 3,
	STATE_UPDATE_WITH_AVATAR = 4
}

public enum RequestChainType
{
	None = 0,
	ChainOnly = 1,
	ChainAndFetch = 2,
	ChainAndLogOut = 3,
	ChainAndNonLogged = 4
}

public enum TypeTask
{
	TASK_ENTER = 1,
	TASK_FETCH = 2,
	TASK_PING = 3,
	TASK_SNEAKING = 4,
	TASK_LOGIN = 5,
	TASK_FB_LOGIN = 6,
	TASK_FORGOT_PASS = 7,
	TASK_LOGOUT = 8,
	TASK_EVENTS = 11,
	TASK_CHAIN = 12,
	TASK_SPOT = 13,
	TASK_CUSTOM = 14,
	TASK_SUPPORT = 15,
	TASK_CUTT_AR_SEND = 16,
	TASK_BDL_AR_SEND = 17
}

namespace HTTP
{
	public enum RequestState
	{
		Waiting = 0,
		Reading = 1,
		Done = 2
	}
}
