using UnityEngine;

/// <summary>
/// One physics layer, picked in the inspector by its index.
/// </summary>
[System.Serializable]
public struct Layer
{
	[SerializeField]
	private int index;

	public int Index
	{
		get { return index; }
		set { index = value; }
	}
}
