using UnityEngine;

/// <summary>
/// A designer-made asset describing one sample that can be bought in the creamery.
/// </summary>
[CreateAssetMenu(
  fileName = "CreamSample", menuName = "Utopia9/CreamSample", order = 1)]
public class CreamSample : ScriptableObject {

  /// The human readable identifier of a sample
  public string description;

  /// How much points does the sample in the creamery cost
  public int pointCost;

  /// Icon used for sample indication
  public Sprite icon;
}
