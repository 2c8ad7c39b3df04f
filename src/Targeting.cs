/*
 * Holds a list of Target components that callers add and remove; a Target only references a
 * Destructible.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Target : MonoBehaviour {

	public Destructible destructible;
}

public class Targeting : MonoBehaviour {

	private List<Target> targets = new List<Target>();

	/// <summary>
	/// Returns a copy, so adding or removing targets while a caller walks the result does not
	/// disturb that walk.
	/// </summary>
	public IEnumerable GetTargets() {
		return new List<Target>( targets );
	}

	public void AddTarget( Target target ) {
	
		if( target == null ) {
			Debug.LogError( "Target was null", this.gameObject );
			return;
		}

		// Duplicates are kept; List.Remove deletes only the first match.
		targets.Add( target );
	}

	public void RemoveTarget( Target target ) {

		if( target == null ) {
			Debug.LogError( "Target was null", this.gameObject );
			return;
		}

		targets.Remove( target );
	}
}
