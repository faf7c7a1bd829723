/*
 * An asset type that stores a single string key in IAPKey.
 */
using UnityEngine;

public class IAPIdentifier : ScriptableObject
{
	public string IAPKey;
}
