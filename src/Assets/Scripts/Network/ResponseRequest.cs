// The answer to one request: {"success": bool, "error": "...", "data": {...}}.
public class ResponseRequest
{
    private readonly TypeTask typeTask;
    private readonly bool success;
    private readonly string error;
    private readonly JSONObject data;

    public ResponseRequest(TypeTask pTypeTask, bool pSuccess, string pError, JSONObject pData)
    {
        typeTask = pTypeTask;
        success = pSuccess;
        // Error and data are never null after construction: a missing error becomes an empty
        // string and missing data an empty object. Callers can therefore use Error() and Data()
        // without a null check.
        error = pError ?? string.Empty;
        data = pData ?? new JSONObject(JSONObject.Type.OBJECT);
    }

    public static ResponseRequest FromWWW(TypeTask pTypeTask, UnityEngine.WWW pWWW)
    {
        // A transport error takes precedence, and the body is then not parsed.
        if (!string.IsNullOrEmpty(pWWW.error))
            return new ResponseRequest(pTypeTask, false, pWWW.error, null);

        JSONObject json = new JSONObject(pWWW.text);
        // A body that is not a JSON object with a success field becomes a failure whose error is
        // bad_response.
        if (json.type != JSONObject.Type.OBJECT || !json.HasField("success"))
            return new ResponseRequest(pTypeTask, false, "bad_response", null);

        string error = json.HasField("error") ? json["error"].str : null;
        return new ResponseRequest(pTypeTask, json["success"].b, error, json["data"]);
    }

    public bool SuccessRequest()
    {
        return success;
    }

    public string Error()
    {
        return error;
    }

    public TypeTask TypeTask()
    {
        return typeTask;
    }

    public JSONObject Data()
    {
        return data;
    }
}
