// Stand-in for the native plug-ins' iCloud key-value store: values kept in memory, answers raised on the next frame.
using System;
using System.Collections.Generic;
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
    private static readonly Dictionary<string, string> Store = new Dictionary<string, string>();

    static iCloudManager()
    {
        EngineHost.OnReset(() => { Store.Clear(); OnCloudDataReceivedAction = null; });
    }

    public static event Action<iCloudData> OnCloudDataReceivedAction;

    public void SetString(string key, string value) { Store[key] = value; }

    public void RequestDataForKey(string key)
    {
        Store.TryGetValue(key, out var value);
        EngineHost.Post(() => OnCloudDataReceivedAction?.Invoke(new iCloudData(key, value)));
    }
}
