/*
 * Each key's value is stored alone in its own file, replacing any earlier one. The bytes carry no
 * type mark, so Load must ask for the type that Save wrote. Only int, bool and string are handled;
 * any other type throws NotSupportedException.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// One binary file per key under Application.persistentDataPath. A file cut short raises
/// EndOfStreamException on Load.
/// </summary>
public static class GameDataController
{
    public static void Save<T>(T value, string key)
    {
        using (var writer = new BinaryWriter(File.Open(FilePath(key), FileMode.Create)))
        {
            object v = value;
            // Going through object lets the generic value be cast to its concrete type; a null
            // string is written as an empty one.
            if (typeof(T) == typeof(int)) writer.Write((int)v);
            else if (typeof(T) == typeof(bool)) writer.Write((bool)v);
            else if (typeof(T) == typeof(string)) writer.Write((string)v ?? string.Empty);
            else throw new NotSupportedException(typeof(T).Name);
        }
    }

    public static T Load<T>(string key)
    {
        // A key with no file throws here, and Exists can tell this beforehand.
        using (var reader = new BinaryReader(File.OpenRead(FilePath(key))))
        {
            object v;
            if (typeof(T) == typeof(int)) v = reader.ReadInt32();
            else if (typeof(T) == typeof(bool)) v = reader.ReadBoolean();
            else if (typeof(T) == typeof(string)) v = reader.ReadString();
            else throw new NotSupportedException(typeof(T).Name);
            return (T)v;
        }
    }

    public static bool Exists(string key)
    {
        return File.Exists(FilePath(key));
    }

    public static void Delete(string key)
    {
        File.Delete(FilePath(key));
    }

    private static string FilePath(string key)
    {
        // The key is used directly as the file name.
        return Path.Combine(Application.persistentDataPath, key);
    }
}
