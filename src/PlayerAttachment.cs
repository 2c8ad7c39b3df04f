using UnityEngine;

/// <summary>
/// A piece worn on a character's dressform (a pouch, a shoulder plate). Its hit targets damage the
/// destructible it is attached for, and it goes when its owner goes.
/// </summary>
public class PlayerAttachment : MonoBehaviour
{
	public enum Anchor { LegLeft, LegRight, ArmLeft, ArmRight, Helm, Cap, Hat, Neck }

	public Anchor anchor;

	public Target[] targets;

	private Dressform dressform;
	private Transform owner;

	/// <summary>
	/// Sits at zero offset on the dressform's anchor; a dressform without that anchor holds it on
	/// the owner instead.
	/// </summary>
	public void AttachTo(Destructible destructible, Transform owner, Dressform dressform)
	{
		this.owner = owner;
		this.dressform = dressform;
		foreach (Target target in targets)
		{
			target.destructible = destructible;
		}
		Transform parent = GetAnchor(dressform);
		transform.parent = parent != null ? parent : owner;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
		dressform.AddAttachment(this);
	}

	private Transform GetAnchor(Dressform dressform)
	{
		switch (anchor)
		{
			case Anchor.LegLeft: return dressform.anchorLegLeft;
			case Anchor.LegRight: return dressform.anchorLegRight;
			case Anchor.ArmLeft: return dressform.anchorArmLeft;
			case Anchor.ArmRight: return dressform.anchorArmRight;
			case Anchor.Helm: return dressform.anchorHelm;
			case Anchor.Cap: return dressform.anchorCap;
			case Anchor.Hat: return dressform.anchorHat;
			default: return dressform.anchorNeck;
		}
	}

	/// <summary>
	/// The attachment sits on the body, not under its owner, so it is removed here once the owner
	/// (an armor item or a mutant) is destroyed. Before AttachTo it has no owner to follow.
	/// </summary>
	protected void LateUpdate()
	{
		if (dressform != null && owner == null)
		{
			Destroy(gameObject);
		}
	}

	protected void OnDestroy()
	{
		if (dressform != null)
		{
			dressform.RemoveAttachment(this);
		}
	}
}
