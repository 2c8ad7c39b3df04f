/*
 * Holds an immutable name with an optional text value. The name-only constructor leaves value
 * null. The numeric constructors convert with ToString, so the text follows the current culture.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;


public class ItemDescriptionProperty
{
	public readonly string name;
	public readonly string value;

	public ItemDescriptionProperty( string name )
	{
		this.name = name;
		this.value = null;
	}

	public ItemDescriptionProperty( string name, string value )
	{
		this.name = name;
		this.value = value;
	}

	public ItemDescriptionProperty( string name, int value )
	{
		this.name = name;
		this.value = value.ToString();
	}
	
	public ItemDescriptionProperty( string name, float value )
	{
		this.name = name;
		this.value = value.ToString();
	}
}
