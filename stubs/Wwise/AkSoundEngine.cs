// Stand-in for the Wwise Unity integration (AkSoundEngine): prints banks (once each), events and states, records RTPC values.
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT { AK_NotImplemented = 0, AK_Success = 1, AK_Fail = 2 }

public static class AkSoundEngine
{
    static readonly HashSet<string> _banks = new HashSet<string>();
    /// <summary>Last RTPC value per "Name on Object"; not printed (set every frame).</summary>
    public static readonly Dictionary<string, float> RtpcValues = new Dictionary<string, float>();
    static uint _nextId;

    static AkSoundEngine()
    {
        Engine.Booting += () => { _banks.Clear(); RtpcValues.Clear(); };
    }

    static string On(GameObject go) => go == null ? "" : " on " + go.name;

    public static AKRESULT LoadBank(string bankName, out uint bankId)
    {
        bankId = (uint)bankName.GetHashCode();
        if (!_banks.Add(bankName)) return AKRESULT.AK_Success;
        Debug.Log("Wwise LoadBank " + bankName);
        return AKRESULT.AK_Success;
    }

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        Debug.Log("Wwise PostEvent " + eventName + On(gameObject));
        return ++_nextId;
    }

    public static AKRESULT SetRTPCValue(string name, float value, GameObject gameObject)
    {
        RtpcValues[name + On(gameObject)] = value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetState(string stateGroup, string state)
    {
        Debug.Log("Wwise SetState " + stateGroup + " = " + state);
        return AKRESULT.AK_Success;
    }
}
