/*
 * Holds a fractional ammo amount for one ammo type, capped at ammoMax, and saves or restores it as
 * a float followed by a bool, so reads must keep that order.
 */
using System.IO;
using UnityEngine;

public class AmmoContainer : MonoBehaviour
{
	public AmmoType ammoType;

	public string nameSingular;

	public string namePlural;

	public int ammoMax = 100;

	public float worth = 1f;

	public float rate = 1f;

	private float ammoValue;

	private bool ammoFilled;

	public void WriteAmmoState(Stream stream)
	{
		BinaryWriter binaryWriter = new BinaryWriter(stream);
		binaryWriter.Write(ammoValue);
		binaryWriter.Write(ammoFilled);
		binaryWriter.Flush();
	}

	public void ReadAmmoState(Stream stream)
	{
		BinaryReader binaryReader = new BinaryReader(stream);
		ammoValue = binaryReader.ReadSingle();
		ammoFilled = binaryReader.ReadBoolean();
	}

	public float GetRatio()
	{
		return ammoValue / ammoMax;
	}

	public int GetCount()
	{
		return Mathf.FloorToInt(ammoValue);
	}

	/// <summary>
	/// The filled flag is saved with the amount, so a container is filled at most once, even across
	/// a save and load.
	/// </summary>
	public void FillAmmo()
	{
		if (!ammoFilled)
		{
			ammoValue = ammoMax;
			ammoFilled = true;
		}
	}

	public bool IsFull()
	{
		return GetCount() >= ammoMax;
	}

	public void Use(int count)
	{
		if (GetCount() < count)
		{
			throw new UnityException("Insufficient ammo");
		}
		ammoValue -= count;
	}

	/// <summary>
	/// Returns how much of valueToAdd was used. Example: worth 2, ammoMax 100, 40 held and 200
	/// offered needs 100 ammo, which exceeds the 60 space, so it fills and returns 120.
	/// </summary>
	public float TryAddValue(float valueToAdd)
	{
		if (worth == 0f)
		{
			return 0f;
		}
		float space = ammoMax - ammoValue;
		float ammoToAdd = valueToAdd / worth;
		if (ammoToAdd >= space)
		{
			ammoValue = ammoMax;
			return space * worth;
		}
		ammoValue += ammoToAdd;
		return valueToAdd;
	}
}
