// Stand-in for the Wwise Unity integration (AkSoundEngine): records and prints banks, events and states, records RTPC values.
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT { AK_NotImplemented = 0, AK_Success = 1, AK_Fail = 2 }

public static class AkSoundEngine
{
    public static readonly List<string> LoadedBanks = new List<string>();
    /// <summary>Every posted event as "Event on Object", in order.</summary>
    public static readonly List<string> PostedEvents = new List<string>();
    /// <summary>Last RTPC value per "Name on Object"; not printed (set every frame).</summary>
    public static readonly Dictionary<string, float> RtpcValues = new Dictionary<string, float>();
    public static readonly Dictionary<string, string> States = new Dictionary<string, string>();
    static uint _nextId;

    static AkSoundEngine()
    {
        Engine.Booting += () => { LoadedBanks.Clear(); PostedEvents.Clear(); RtpcValues.Clear(); States.Clear(); };
    }

    static string On(GameObject go) => go == null ? "" : " on " + go.name;

    public static AKRESULT LoadBank(string bankName, out uint bankId)
    {
        bankId = (uint)bankName.GetHashCode();
        if (LoadedBanks.Contains(bankName)) return AKRESULT.AK_Success;
        LoadedBanks.Add(bankName);
        Debug.Log("Wwise LoadBank " + bankName);
        return AKRESULT.AK_Success;
    }

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        PostedEvents.Add(eventName + On(gameObject));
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
        States[stateGroup] = state;
        Debug.Log("Wwise SetState " + stateGroup + " = " + state);
        return AKRESULT.AK_Success;
    }
}
