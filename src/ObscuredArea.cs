using UnityEngine;

/// <summary>
/// A place, such as tall grass, where nobody is seen: enemies neither spot targets in it nor look
/// for them from it. It relies on Level.current existing while it is enabled or disabled.
/// </summary>
public class ObscuredArea : MonoBehaviour {

	public Volume volume;

	public bool IsObscuringPoint(Vector3 point) {
		return volume.ContainsPoint(point);
	}

	public void OnEnable() {
		Level.current.AddObscurance(this);
	}

	public void OnDisable() {
		Level.current.RemoveObscurance(this);
	}
}
