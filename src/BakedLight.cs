using UnityEngine;

public class BakedLight : MonoBehaviour {
    // Use this for initialization
    protected void Start () {
        var light = this.GetComponent<Light>();
        light.intensity *= 3;
	}
}
