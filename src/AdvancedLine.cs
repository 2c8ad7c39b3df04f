using UnityEngine;

/// <summary>
/// A line of nodes from source to target that sags with slack and eases towards its shape, drawn
/// through a LineRenderer. Node origins are given in line space: the line runs from (0,0,0) at the
/// source to (0,0,1) at the target, and sideways offsets are measured in line lengths too.
/// </summary>
public class AdvancedLine : MonoBehaviour {

    public class Node {
        public Vector3 origin;
        public Vector3 position;
    }

    public Transform source;
    public Vector3 sourceOffset;
    public Transform target;
    public Vector3 targetOffset;

    /// <summary>
    /// Sag at the middle of the line in world units, before slackMultiplier.
    /// </summary>
    public float slack = 1f;
    public float slackMultiplier = 1f;
    /// <summary>
    /// How fast nodes ease towards their place; higher is stiffer.
    /// </summary>
    public float stiffness = 20f;

    /// <summary>
    /// Nodes the line starts with; a Beam regenerates them to fit each shot.
    /// </summary>
    public int initialNodeCount = 8;

    public LineRenderer lineRenderer;
    public ParticleSystem[] particles;

    public Node[] nodes { get; private set; }
    bool snap = true;

    public int nodeCount {
        get { return nodes.Length; }
    }

    /// <summary>
    /// Maps a world point into the line space of a line from origin to destination.
    /// </summary>
    public static Vector3 ToLineSpace(Vector3 origin, Vector3 destination, Vector3 point) {
        Vector3 line = destination - origin;
        Quaternion inverse = Quaternion.Inverse(Quaternion.LookRotation(line));
        return inverse * (point - origin) / line.magnitude;
    }

    protected void Awake() {
        RegenerateNodes(initialNodeCount);
    }

    public Vector3 GetStartPosition() {
        return source.TransformPoint(sourceOffset);
    }

    public Vector3 GetEndPosition() {
        return target.TransformPoint(targetOffset);
    }

    /// <summary>
    /// New nodes are spread evenly from source to target.
    /// </summary>
    public void RegenerateNodes(int count) {
        nodes = new Node[count];
        for (int i = 0; i < count; i++) {
            float alpha = count > 1 ? (float)i / (count - 1) : 0f;
            nodes[i] = new Node { origin = Vector3.forward * alpha };
        }
        snap = true;
    }

    public void SetNodeOrigins(Vector3[] origins) {
        for (int i = 0; i < nodes.Length; i++) {
            nodes[i].origin = origins[i];
        }
    }

    /// <summary>
    /// The nodes jump straight to their place on the next update instead of easing there.
    /// </summary>
    public void ResetBeam() {
        snap = true;
    }

    public void RestartParticles() {
        foreach (ParticleSystem ps in particles) {
            ps.Clear();
            ps.Play();
        }
    }

    protected void LateUpdate() {
        if (source == null || target == null) {
            return;
        }
        UpdateNodes(snap ? 1f : 1f - Mathf.Exp(-stiffness * Time.deltaTime));
        snap = false;
    }

    void UpdateNodes(float blend) {
        Vector3 start = GetStartPosition();
        Vector3 end = GetEndPosition();
        Vector3 line = end - start;
        float length = line.magnitude;
        Quaternion rotation = length > 0f ? Quaternion.LookRotation(line) : Quaternion.identity;
        float sag = slack * slackMultiplier;
        lineRenderer.positionCount = nodes.Length;
        for (int i = 0; i < nodes.Length; i++) {
            Node node = nodes[i];
            // The ends stay on the source and target; the middle sags most: 4a(1-a) is 1 at a=0.5.
            float alpha = Mathf.Clamp01(node.origin.z);
            Vector3 place = start + rotation * (node.origin * length) + Vector3.down * (sag * 4f * alpha * (1f - alpha));
            node.position = Vector3.Lerp(node.position, place, blend);
            lineRenderer.SetPosition(i, node.position);
        }
    }
}
