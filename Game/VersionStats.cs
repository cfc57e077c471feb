/*
 * Returns a text asset's contents with every newline and carriage return removed, as one line.
 */
using System;
using UnityEngine;

public class VersionStats : MonoBehaviour
{
    public static string LoadFromResource(string path)
    {
        TextAsset data = Resources.Load(path) as TextAsset; 
        return data.text.Replace("\n", string.Empty).Replace("\r", string.Empty);
    }
}
