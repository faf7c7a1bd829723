/*
 * Each public method fills a params object for one task type and hands it to CreateTaskJSON.
 * CreateTaskJSON wraps it with the task's integer value and the token and returns the serialized
 * text. Fetch and logout send an empty params object. Login passes no token, which is written as
 * an empty string.
 */
using System.Collections.Generic;

// Builds the bodies of the tasks sent to the server: {"task": n, "token": "...", "params": {...}}.
public static class EncodeJSON
{
    public static string CreateParam_FetchJSON(string pToken)
    {
        return CreateTaskJSON(TypeTask.TASK_FETCH, pToken, new JSONObject(JSONObject.Type.OBJECT));
    }

    public static string CreateParam_LogOutJSON(string pToken)
    {
        return CreateTaskJSON(TypeTask.TASK_LOGOUT, pToken, new JSONObject(JSONObject.Type.OBJECT));
    }

    public static string CreateParam_LoginJSON(string pEmail, string pPassword)
    {
        JSONObject param = new JSONObject(JSONObject.Type.OBJECT);
        param.AddField("email", pEmail);
        param.AddField("password", pPassword);
        return CreateTaskJSON(TypeTask.TASK_LOGIN, null, param);
    }

    public static string CreateParam_ChainJSON(string pToken, List<KidData> pKids)
    {
        // Every kid in the given list is sent, whatever its flag; choosing which kids to send is
        // left to the caller.
        JSONObject kids = new JSONObject(JSONObject.Type.ARRAY);
        foreach (KidData kid in pKids)
        {
            JSONObject jsonKid = new JSONObject(JSONObject.Type.OBJECT);
            jsonKid.AddField("id", kid.id);
            jsonKid.AddField("firstname", kid.firstname);
            // The kid's state travels as an XML string produced by AccountManager.ToXml, not as
            // nested JSON.
            jsonKid.AddField("state", AccountManager.ToXml(kid.state));
            jsonKid.AddField("flag", (int)kid.FlagUpdate);
            kids.Add(jsonKid);
        }

        JSONObject param = new JSONObject(JSONObject.Type.OBJECT);
        param.AddField("kids", kids);
        return CreateTaskJSON(TypeTask.TASK_CHAIN, pToken, param);
    }

    public static string CreateParam_FeedBackJSON(string pToken, string pEmail, string pPhone, string pMessage, string pClient)
    {
        JSONObject param = new JSONObject(JSONObject.Type.OBJECT);
        param.AddField("email", pEmail);
        param.AddField("phone", pPhone);
        param.AddField("message", pMessage);
        param.AddField("client", pClient);
        return CreateTaskJSON(TypeTask.TASK_SUPPORT, pToken, param);
    }

    private static string CreateTaskJSON(TypeTask pTask, string pToken, JSONObject pParams)
    {
        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        json.AddField("task", (int)pTask);
        json.AddField("token", pToken ?? string.Empty);
        json.AddField("params", pParams);
        return json.ToString();
    }
}
