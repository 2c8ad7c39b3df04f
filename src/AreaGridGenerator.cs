/* AreaGridGenerator */
using UnityEngine;

/// <summary>
/// Base for grid-writing steps: subclasses fill generator.grid in Generate and reset themselves in
/// Clear.
/// </summary>
public abstract class AreaGridGenerator : MonoBehaviour {

    public AreaGenerator generator;

    public abstract void Clear();
    public abstract void Generate();

}
