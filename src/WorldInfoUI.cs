/*
 * Draws a two-segment leader line from the node nearest a destination point to that point, with a
 * dot at the end. UpdateLines copies target's position into destination, shows the lines only when
 * renderLines is set and the point is not culled, and then projects the point onto the canvas
 * plane. Render picks the nearest node and draws line1 and line2 through a bend whose angle comes
 * from slope.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public abstract class WorldInfoUI : MonoBehaviour {
    // Runtime Properties
    public Transform target;
    /// <summary>
    /// Overwritten with target's position on every update while target is set; otherwise it is read
    /// as a world point, or as a screen point when worldSpace is false.
    /// </summary>
    public Vector3 destination;
    public Camera worldCamera;

    [FormerlySerializedAs("points")]
    public RectTransform[] nodes;

    public Text headerText;
    public Text bodyText;
    public PortraitRenderer portrait;

    public UILine line1;
    public UILine line2;
    public Image dot;
    public Canvas canvas;

    public bool reverseDirection;

    public bool cullLinesOutsideView;

    [SerializeField]
    private bool renderLines;

    public bool worldSpace = true;
    public float slope = 1f;

    #region Updating

    public virtual void UpdateUI() {
        UpdateLines();
    }
    protected void UpdateLines() {
        if (target != null) {
            destination = target.position;
        }

        // The lines and the dot are toggled on every update, even when nothing changes.
        bool linesActive = AreLinesActive();
        UpdateLinesActive(linesActive);

        // Optimization, don't perform line calculations if we're inactive
        if (linesActive) {
            UpdateLinesRendering();
        }
    }
    protected void UpdateLinesRendering() {
        Vector3 screenDest = worldSpace ?
            ToScreen(destination) : destination;
        Vector3 worldPoint;
        RectTransform rectTransform = canvas.transform as RectTransform;

        // Maps the screen point onto the canvas plane as seen by the canvas camera; the bool
        // result is ignored.
        RectTransformUtility.ScreenPointToWorldPointInRectangle(
            rectTransform,
            screenDest,
            canvas.worldCamera,
            out worldPoint);

        Render(worldPoint);
    }

    #endregion

    #region Culling
    public bool IsCulled() {
        // This local shadows the target field.
        Vector3 target = this.target != null ? this.target.position : destination;
        return IsCulled(ToScreen(target));
    }
    bool IsCulled(Vector3 screen) {
        if (!cullLinesOutsideView) return false;
        if (!worldSpace) {
            Debug.LogWarning("Culling not implemented when using screen space");
            return false;
        }
        // Camera is either behind or beyond max view distance.
        if (screen.z < Camera.main.nearClipPlane) return true;
        if (screen.z > Camera.main.farClipPlane) return true;
        return !IsOnScreen(screen);
    }
    private Vector3 ToScreen(Vector3 destination) {
        Camera camera = worldCamera;
        if (worldCamera == null) camera = Camera.main;
        return camera.WorldToScreenPoint(destination);
    }

    private bool IsOnScreen(Vector3 screenDestination) {
        // The on-screen test uses the canvas camera's pixel rect, not the camera that was used for
        // the projection.
        Rect bounds = canvas.worldCamera.pixelRect;
        return screenDestination.z >= 0 && bounds.Contains(screenDestination);
    }
    #endregion

    /// <summary>
    /// Picks the node nearest destination by world distance, so nodes must contain at least one
    /// entry.
    /// </summary>
    public void Render(Vector3 destination) {
        // Start from first node then iterate forward until closest is found
        RectTransform closest = null;
        float distance = Mathf.Infinity;
        foreach (RectTransform node in nodes) {
            Vector3 pos = node.position;
            float dist = Vector3.Distance(pos, destination);
            if (dist < distance) {
                distance = dist;
                closest = node;
            }
        }

        // reverseDirection only swaps which end the two lines start from; the dot is always placed
        // at destination.
        if (reverseDirection) {
            Render(destination, closest.position);
        } else {
            Render(closest.position, destination);
        }
        dot.rectTransform.position = destination;
    }

    /// <summary>
    /// Draws a diagonal with gradient slope followed by a straight leg. Example with slope 1: from
    /// (0,0) to (100,30) bends at (30,30) and then runs horizontally; from (0,0) to (10,50) bends
    /// at (10,10) and then runs vertically. The z coordinate of the bend is halfway between the
    /// ends.
    /// </summary>
    public void Render(Vector3 from, Vector3 to) {
        Vector3 dist = to - from;
        float distX = Mathf.Abs(dist.x);
        float distY = Mathf.Abs(dist.y);

        if (distX > distY / slope) {
            float x = from.x + Mathf.Sign(dist.x) * distY / slope;
            float y = from.y + dist.y;
            float z = Mathf.Lerp(from.z, to.z, 0.5f);
            Vector3 middle = new Vector3(x, y, z);

            line1.Render(from, middle);
            line2.Render(middle, to);
        } else {
            float x = from.x + dist.x;
            float y = from.y + Mathf.Sign(dist.y) * distX * slope;
            float z = Mathf.Lerp(from.z, to.z, 0.5f);
            Vector3 middle = new Vector3(x, y, z);

            line1.Render(from, middle);
            line2.Render(middle, to);
        }
    }

    public void ShowUI() {
        gameObject.SetActive(true);
    }
    public void HideUI() {
        gameObject.SetActive(false);
    }

    public void SetRenderLines(bool rendering) {
        renderLines = rendering;
    }
    /// <summary>
    /// Lines show only when rendering is switched on and the destination is not culled.
    /// </summary>
    private bool AreLinesActive() {
        return renderLines && !IsCulled();
    }
    void UpdateLinesActive(bool active) {
        line1.gameObject.SetActive(active);
        line2.gameObject.SetActive(active);
        dot.gameObject.SetActive(active);
    }
}
