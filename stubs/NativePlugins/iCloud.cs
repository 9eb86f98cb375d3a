// Stand-in for the native plug-ins' iCloud key-value store: the data and the event the game listens to; nothing is stored here.
using System;
using SA.Common.Pattern;
using UnityEngine;

public class iCloudData
{
    public iCloudData(string key, string value)
    {
        Key = key;
        StringValue = value ?? string.Empty;
    }

    public string Key { get; }
    public string StringValue { get; }
    public bool IsEmpty => StringValue.Length == 0;
}

public class iCloudManager : Singleton<iCloudManager>
{
    static iCloudManager()
    {
        EngineHost.OnReset(() => { OnCloudDataReceivedAction = null; });
    }

    public static event Action<iCloudData> OnCloudDataReceivedAction;
}
