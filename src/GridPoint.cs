/*
 * Places this object on a skewed grid from integer coordinates i and j, in edit mode as well as
 * play mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GridPoint : MonoBehaviour {

    public Vector3 iDirection = new Vector3(2, 1 ,0);
    public Vector3 jDirection = new Vector3(-2, 1 ,0);
    public float mapScale = 1;

    public int i;
    public int j;

    public Vector3 offset;
    


	protected void Update ()
    {
        // The directions are normalized, so only their angle counts: i=1, j=1 and scale 1 give
        // about (0, 0.894, 0), plus offset.
        Vector3 iPosition = (i) * iDirection.normalized * mapScale;
        Vector3 jPosition = (j) * jDirection.normalized * mapScale;

        transform.localPosition = iPosition + jPosition + offset;
	}
}
