using UnityEngine;

/// <summary>
/// Marks a Vector2 whose x and y are a lower and upper value between min and max, for an editor
/// drawer to show as one slider with two handles.
/// </summary>
public class MinMaxSliderAttribute : PropertyAttribute
{
    public float min;
    public float max;
    public MinMaxSliderAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}
