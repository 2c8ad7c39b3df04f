/*
 * Draws a timed beam made of several AdvancedLine renderers running from a source transform to a
 * target point. Fire restarts the life timer, places and aims the beam, and resets, activates and
 * slackens every line; the first lines can be wound into a helix around the beam axis. Update
 * counts life down and, on expiry, passes the beam to expireHandler or destroys it, while
 * LateUpdate recomputes each line's slack from its length and the life left.
 */
using UnityEngine;

public class Beam : MonoBehaviour {

    public delegate void ExpireHandler(Beam source);

    public float lifespan;
    float life;
    bool userOwned;

    public AdvancedLine[] lines;

    public AnimationCurve slackOverDistance;
    public AnimationCurve slackOverLifeAlpha;
    public ExpireHandler expireHandler;
    public Animator[] resetAnimators;

    // Twisting attributes
    public float twistOffset;
    public int twistingLineCount = 2;
    public float twistLength = 10;
    public float twistWidth = 0.5f;
    public AnimationCurve twistOverLength;

    /// <summary>
    /// Parenting to source makes the beam follow it; each line gets its index so that only indices
    /// below twistingLineCount are twisted.
    /// </summary>
    public void Fire(Transform source, Vector3 from, Vector3 to, Vector3[] points) {
        life = lifespan;
        transform.parent = source;
        transform.position = from;
        transform.rotation = Quaternion.LookRotation(to - from);

        for (int i = 0; i < lines.Length; i++) {
            AdvancedLine line = lines[i];
            ResetLine(line);
            ActivateLine(line, i, source, from, to, points);
            UpdateLineSlack(line);
        }
    }

    /// <summary>
    /// Spaces at least two points evenly from 0 to 1 along local forward. Example: ends 10 apart
    /// with nodeLength 3 give round(3.33) = 3 points, at 0, 0.5 and 1.
    /// </summary>
    Vector3[] GenerateNodePoints(Vector3 from, Vector3 to, float nodeLength) {
        float distanceBetweenPoints = Vector3.Distance(from, to);
        int pointCount = Mathf.Max(2, Mathf.RoundToInt(distanceBetweenPoints / nodeLength));
        Vector3[] points = new Vector3[pointCount];
        for (int i = 0; i < points.Length; i++) {
            float alpha = (float)i / (points.Length - 1);
            points[i] = Vector3.forward * alpha;
        }
        return points;
    }

    public void Cleanup() {
        foreach (AdvancedLine line in lines) {
            ResetLine(line);
        }
    }

    void ResetLine(AdvancedLine line) {
        line.RestartParticles();
        line.ResetBeam();
    }

    void ActivateLine(AdvancedLine line, int lineIndex, Transform source, Vector3 origin, Vector3 destination, Vector3[] points) {
        float distanceBetweenPoints = Vector3.Distance(origin, destination);
        if (!line.gameObject.activeSelf) {
            line.gameObject.SetActive(true);
        }
        // The start is stored relative to the source in its local space, while the target
        // transform is moved to the world destination.
        line.sourceOffset = source.InverseTransformPoint(origin);
        line.source = source;
        line.target.position = destination;
        int pointCount = points.Length;
        if (pointCount != line.nodeCount) {
            line.RegenerateNodes(pointCount);
        }
        // lineAlpha is each twisted line's phase as a fraction of a turn: two twisting lines get 0
        // and 0.5, which puts them on opposite sides of the helix.
        if (lineIndex < twistingLineCount && twistWidth != 0) {
            float lineAlpha = (float)lineIndex / twistingLineCount;
            points = TwistNodes(points, lineAlpha, distanceBetweenPoints);
        }
        line.SetNodeOrigins(points);
    }

    Vector3[] TwistNodes(Vector3[] points, float lineAlpha, float length) {
        // Both the turn count and the radius depend on beam length: length 20 with twistLength 10
        // gives 2 turns, and twistWidth 0.5 becomes 0.025 before the curve scales it.
        float rotationsOverLength = length / twistLength;
        float twistWidthAdjusted = twistWidth / length;
        Vector3[] adjusted = new Vector3[points.Length];
        for (int i = 0; i < points.Length; i++) {
            float alphaAlongBeam = (float)i / (points.Length - 1);
            float x = Mathf.Cos((alphaAlongBeam * rotationsOverLength + lineAlpha + twistOffset) * Mathf.PI * 2);
            float y = Mathf.Sin((alphaAlongBeam * rotationsOverLength + lineAlpha + twistOffset) * Mathf.PI * 2);
            Vector3 position = Vector3.up * y + Vector3.right * x;
            // The width curve is sampled at the distance along the beam in world units, not at the
            // 0-to-1 fraction.
            float widthMultiplier = twistOverLength.Evaluate(alphaAlongBeam * length);
            adjusted[i] = points[i] + position * twistWidthAdjusted * widthMultiplier;
        }
        return adjusted;
    }

    public void Initialize(bool userOwned) {
        SetOwner(userOwned);
        foreach (Animator animator in resetAnimators) {
            animator.SetTrigger("Reset");
        }
    }

    void SetOwner(bool userOwned) {
        this.userOwned = userOwned;
    }

    bool IsUserOwned() {
        return userOwned;
    }

    /// <summary>
    /// Once life reaches zero the expiry branch runs on every frame; only Fire raises life again.
    /// </summary>
    protected void Update() {
        life -= Time.deltaTime;
        if (life <= 0) {
            if (expireHandler != null) {
                expireHandler(this);
            } else {
                Destroy(gameObject);
            }
        }
    }

    protected void LateUpdate() {
        foreach (AdvancedLine line in lines) {
            UpdateLineSlack(line);
        }
    }

    /// <summary>
    /// Slack is the product of both curves. Example: lifespan 0.5 with 0.25 left samples
    /// slackOverLifeAlpha at 0.5.
    /// </summary>
    void UpdateLineSlack(AdvancedLine line) {
        Vector3 start = line.GetStartPosition();
        Vector3 end = line.GetEndPosition();
        float distance = Vector3.Distance(start, end);

        float lifeAlpha = Mathf.Clamp01(life / lifespan);
        float slackOverDistanceValue = slackOverDistance.Evaluate(distance);
        float slackOverLifeAlphaValue = slackOverLifeAlpha.Evaluate(lifeAlpha);

        line.slackMultiplier = slackOverDistanceValue * slackOverLifeAlphaValue;
    }

}
