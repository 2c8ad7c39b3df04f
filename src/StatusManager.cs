/// <summary>
/// A timed state a hit can put a character in, such as stunned or electrified. A hit's power is
/// the state's length in seconds, scaled by durationPerPower; a longer hit extends it, a shorter
/// one does not shorten it, and zero or negative power (a blocked hit) does nothing.
/// </summary>
[System.Serializable]
public class StatusManager
{
	public delegate void StatusChanged();

	public event StatusChanged onBegun;
	public event StatusChanged onEnded;

	public float durationPerPower = 1f;

	private float remaining;

	/// <summary>
	/// onBegun fires only when the character was not affected yet, after the state has begun.
	/// </summary>
	public void Apply(float power)
	{
		float duration = power * durationPerPower;
		if (!(duration > remaining))
		{
			return;
		}
		bool begun = !IsAffected();
		remaining = duration;
		if (begun && onBegun != null)
		{
			onBegun();
		}
	}

	public bool IsAffected()
	{
		return remaining > 0f;
	}

	/// <summary>
	/// Counts the state down; onEnded fires once, on the step it runs out.
	/// </summary>
	public void Step(float deltaTime)
	{
		if (!IsAffected())
		{
			return;
		}
		remaining -= deltaTime;
		if (!IsAffected() && onEnded != null)
		{
			onEnded();
		}
	}
}
