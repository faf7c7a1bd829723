// Stand-in for the iTween plug-in (engine host, not iTween's code): one component per tween on its target.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { easeInQuad, easeOutQuad, easeInExpo, easeOutExpo, easeInSine, easeOutSine, easeInOutSine, linear, punch }

    public string type;
    public string method;

    private Dictionary<string, object> _args;
    private float _time, _delay, _runningTime;
    private bool _started, _done, _isLocal;
    private EaseType _ease;
    private Vector3 _from, _to;
    private Vector3[] _path;
    private float _fromValue, _toValue;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to"); }
    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, "move", "by"); }
    public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to"); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to"); }
    public static void PunchScale(GameObject target, Vector3 amount, float time) { Launch(target, Hash("amount", amount, "time", time), "punch", "scale"); }
    public static void ShakePosition(GameObject target, Vector3 amount, float time) { Launch(target, Hash("amount", amount, "time", time), "shake", "position"); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", "float"); }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
            tween.Dispose();
    }

    private static void Launch(GameObject target, Hashtable args, string type, string method)
    {
        var clean = new Dictionary<string, object>();
        foreach (DictionaryEntry entry in args)
        {
            object value = entry.Value;
            // Only int is widened to float here, while real iTween also turns doubles into floats,
            // so a double argument makes the later float casts throw in this stub.
            if (value is int i) value = (float)i;
            clean[entry.Key.ToString().ToLowerInvariant()] = value;
        }
        iTween tween = target.AddComponent<iTween>();
        tween.type = type;
        tween.method = method;
        tween._args = clean;
        // Only time sets the length, while real iTween also accepts a speed argument and loop
        // types, both of which this stub ignores.
        tween._time = clean.TryGetValue("time", out object t) ? (float)t : 1f;
        tween._delay = clean.TryGetValue("delay", out object dl) ? (float)dl : 0f;
        tween._isLocal = clean.TryGetValue("islocal", out object il) && (bool)il;
        tween._ease = type == "punch" ? EaseType.punch : EaseType.easeOutExpo;
        if (clean.TryGetValue("easetype", out object ease))
            tween._ease = ease is EaseType e ? e : (EaseType)Enum.Parse(typeof(EaseType), ease.ToString(), true);
    }

    private void Dispose()
    {
        _done = true;
        Destroy(this);
    }

    private void Update()
    {
        if (_done || _args == null) return;
        if (!_started)
        {
            _delay -= Time.deltaTime;
            if (_delay > 0f) return;
            TweenStart();
            if (_done) return;
        }
        else
        {
            _runningTime += Time.deltaTime;
        }
        if (_runningTime >= _time)
        {
            Apply(1f);
            _done = true;
            // The message gets no argument because oncompleteparams is ignored, while real iTween
            // passes that value to the completion message.
            Callback("oncomplete", _args.TryGetValue("oncompletetarget", out object t) && t is GameObject go ? go : gameObject, null);
            Destroy(this);
            return;
        }
        Apply(_runningTime / _time);
    }

    private void TweenStart()
    {
        _started = true;
        if (type != "value")
            foreach (iTween other in GetComponents<iTween>())
                if (other != this && other._started && !other._done && other.type == type && other.method == method)
                    other.Dispose();

        Transform tr = transform;
        switch (type)
        {
            case "move":
                _from = _isLocal ? tr.localPosition : tr.position;
                if (method == "by")
                {
                    Vector3 start = tr.position;
                    // The offset comes only from x, y and z, while real iTween MoveBy also accepts
                    // an "amount" vector, which this stub ignores.
                    tr.Translate(AxisVector(Vector3.zero));
                    _from = start;
                    _to = tr.position;
                    tr.position = start;
                    _isLocal = false;
                }
                else if (_args.TryGetValue("path", out object path))
                {
                    var points = new List<Vector3> { _from };
                    points.AddRange((Vector3[])path);
                    _path = new Vector3[points.Count + 2];
                    points.CopyTo(_path, 1);
                    _path[0] = points[0] + (points[0] - points[1]);
                    _path[_path.Length - 1] = points[points.Count - 1] + (points[points.Count - 1] - points[points.Count - 2]);
                    _to = points[points.Count - 1];
                }
                else
                {
                    _to = _args.TryGetValue("position", out object pos) ? (Vector3)pos : AxisVector(_from);
                }
                break;
            case "scale":
                _from = tr.localScale;
                _to = _args.TryGetValue("scale", out object scale) ? (Vector3)scale : AxisVector(_from);
                break;
            case "rotate":
                _from = tr.eulerAngles;
                // Only x, y and z are read, so a "rotation" argument, which real iTween RotateTo
                // accepts, has no effect here.
                _to = AxisVector(_from);
                break;
            case "punch":
                _from = tr.localScale;
                _to = (Vector3)_args["amount"];
                break;
            case "shake":
                _from = tr.position;
                _to = (Vector3)_args["amount"];
                break;
            case "value":
                _fromValue = (float)_args["from"];
                _toValue = (float)_args["to"];
                break;
        }
    }

    private Vector3 AxisVector(Vector3 start)
    {
        if (_args.TryGetValue("x", out object x)) start.x = (float)x;
        if (_args.TryGetValue("y", out object y)) start.y = (float)y;
        if (_args.TryGetValue("z", out object z)) start.z = (float)z;
        return start;
    }

    private void Apply(float percentage)
    {
        Transform tr = transform;
        float k = percentage >= 1f ? 1f : Ease(_ease, percentage);
        switch (type)
        {
            case "move":
                Vector3 pos = percentage >= 1f ? _to : _path != null ? PathPoint(k) : _from + (_to - _from) * k;
                if (_isLocal) tr.localPosition = pos; else tr.position = pos;
                break;
            case "scale":
                tr.localScale = percentage >= 1f ? _to : _from + (_to - _from) * k;
                break;
            case "rotate":
                Vector3 rotation = _to;
                if (percentage < 1f)
                    rotation = new Vector3(Clerp(_from.x, _to.x, k), Clerp(_from.y, _to.y, k), Clerp(_from.z, _to.z, k));
                tr.eulerAngles = rotation;
                break;
            case "punch":
                tr.localScale = _from + new Vector3(Punch(_to.x, percentage), Punch(_to.y, percentage), Punch(_to.z, percentage));
                break;
            case "shake":
                float left = 1f - percentage;
                Vector3 shake = percentage >= 1f ? _from : _from + new Vector3(
                    UnityEngine.Random.Range(-_to.x * left, _to.x * left),
                    UnityEngine.Random.Range(-_to.y * left, _to.y * left),
                    UnityEngine.Random.Range(-_to.z * left, _to.z * left));
                tr.position = shake;
                break;
            case "value":
                float value = percentage >= 1f ? _toValue : _fromValue + (_toValue - _fromValue) * k;
                // Only value tweens send onupdate here, while real iTween sends it on each update
                // of any tween type and also sends onstart, which this stub never does.
                Callback("onupdate", gameObject, value);
                break;
        }
    }

    private void Callback(string key, GameObject receiver, object arg)
    {
        if (!_args.TryGetValue(key, out object name) || name == null) return;
        receiver.SendMessage((string)name, arg, SendMessageOptions.DontRequireReceiver);
    }

    private Vector3 PathPoint(float t)
    {
        int sections = _path.Length - 3;
        int current = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
        float u = t * sections - current;
        Vector3 a = _path[current], b = _path[current + 1], c = _path[current + 2], d = _path[current + 3];
        return ((d - a + (b - c) * 3f) * (u * u * u) + (a * 2f - b * 5f + c * 4f - d) * (u * u) + (c - a) * u + b * 2f) * 0.5f;
    }

    private static float Clerp(float start, float end, float value)
    {
        float diff = end - start;
        if (diff < -180f) return start + (360f - start + end) * value;
        if (diff > 180f) return start - (360f - end + start) * value;
        return start + diff * value;
    }

    private static float Punch(float amplitude, float value)
    {
        if (value <= 0f || value >= 1f) return 0f;
        const float period = 0.3f;
        return amplitude * Mathf.Pow(2f, -10f * value) * Mathf.Sin(value * (2f * Mathf.PI) / period);
    }

    private static float Ease(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return t * (2f - t);
            case EaseType.easeInExpo: return Mathf.Pow(2f, 10f * (t - 1f));
            case EaseType.easeOutExpo: return 1f - Mathf.Pow(2f, -10f * t);
            case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
            default: return t;
        }
    }
}
