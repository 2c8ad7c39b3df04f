/*
 * A UI Graphic that builds a polyline mesh from Points. It first inserts cap points CapSize from
 * each end, then maps every point into the rect, scaled by the rect size only when relativeSize is
 * set. Each segment becomes a LineThickness-wide quad that shares its starting vertex pair with
 * the end pair of the previous segment. The texture is laid along the line as a strip, with u at 0
 * at the start, 0.5 at the joints and 1 at the end.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UILineRenderer2 : MaskableGraphic
{
    [SerializeField]
    Texture m_Texture;
    public float CapSize = 24f;
    public float LineThickness = 2f;

    public bool UseMargins;
    public Vector2 Margin;

    public Vector2[] Points;

    public bool relativeSize;

    protected override void UpdateGeometry()
    {
        // Forces the legacy path so that the Mesh overload of OnPopulateMesh below is the one that
        // builds the geometry.
        useLegacyMeshGeneration = true;
        base.UpdateGeometry();
    }

    public override Texture mainTexture
    {
        get
        {
            // Without a texture the line still draws, sampling the white texture tinted by color.
            return m_Texture == null ? s_WhiteTexture : m_Texture;
        }
    }

    public Texture texture
    {
        get
        {
            return m_Texture;
        }
        set
        {
            // Returning early on an equal value avoids marking the mesh and material dirty for
            // nothing.
            if (m_Texture == value)
                return;

            m_Texture = value;
            SetVerticesDirty();
            SetMaterialDirty();
        }
    }


    [System.Obsolete]
    protected override void OnPopulateMesh(Mesh m)
    {
        // Fewer than two points overwrites the Points field itself with a diagonal from (0,0) to
        // (1,1).
        if (Points == null || Points.Length < 2)
        {
            Points = new Vector2[]{ new Vector2(0, 0),  new Vector2(1,1)};
        }


        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;

        float offsetX = -rectTransform.pivot.x * rectTransform.rect.width;
        float offsetY = -rectTransform.pivot.y * rectTransform.rect.height;

        // Without relativeSize the points are used as rect-local units, while the pivot offset is
        // still applied.
        if (!relativeSize)
        {
            width = 1;
            height = 1;
        }

        List<Vector2> expanded = new List<Vector2>();
        expanded.Add(Points[0]);

        // Cap start
        {
            // Example: with Points (0,0) and (100,0) and a CapSize of 24, the expanded list is
            // (0,0), (24,0), (76,0), (100,0). The cap distance is measured in point units before
            // scaling.
            Vector2 capPoint = Points[0] + (Points[1] - Points[0]).normalized * CapSize;
            expanded.Add(capPoint);
        }
        for (int i = 1; i < Points.Length - 1; i++)
        {
            expanded.Add(Points[i]);
        }
        // Cap end
        {
            Vector2 capPoint = Points[Points.Length - 1] - (Points[Points.Length - 1] - Points[Points.Length - 2]).normalized * CapSize;
            expanded.Add(capPoint);
        }
        expanded.Add(Points[Points.Length - 1]);



        Vector2[] points = expanded.ToArray();
        // Margins shrink the usable size and shift the origin by half of each margin, which keeps
        // the line centred inside the rect.
        if (UseMargins)
        {
            width -= Margin.x;
            height -= Margin.y;
            offsetX += Margin.x / 2f;
            offsetY += Margin.y / 2f;
        }


        List<Vector3> verts = new List<Vector3>();
        List<int> indices = new List<int>();
        List<Color32> colors = new List<Color32>();
        List<Vector2> uv = new List<Vector2>();

        for (int i = 1; i < points.Length; i++)
        {
            Vector2 prev = points[i - 1];
            Vector2 cur = points[i];

            prev = new Vector2(prev.x * width + offsetX, prev.y * height + offsetY);
            cur = new Vector2(cur.x * width + offsetX, cur.y * height + offsetY);

            // The segment angle in degrees; each quad is built horizontal around prev and cur and
            // then rotated by this angle.
            float angle = Mathf.Atan2(cur.y - prev.y, cur.x - prev.x) * 180f / Mathf.PI;

            Vector2 v1 = prev + new Vector2(0, -LineThickness / 2);
            Vector2 v2 = prev + new Vector2(0, LineThickness / 2);
            Vector2 v3 = cur + new Vector2(0, LineThickness / 2);
            Vector2 v4 = cur + new Vector2(0, -LineThickness / 2);

            // Start corners rotate about prev and end corners about cur, so the quad follows the
            // segment's direction.
            v1 = RotatePointAroundPivot(v1, prev, new Vector3(0, 0, angle));
            v2 = RotatePointAroundPivot(v2, prev, new Vector3(0, 0, angle));
            v3 = RotatePointAroundPivot(v3, cur, new Vector3(0, 0, angle));
            v4 = RotatePointAroundPivot(v4, cur, new Vector3(0, 0, angle));

            // Set Textures
            // Using this lets me use the texture as a data strip.
            if (i == 1)
            {
                Vector2 uvBottom = new Vector2(0,0);
                Vector2 uvTop = new Vector2(0, 1);
                uv.Add(uvTop);
                uv.Add(uvBottom);

                colors.Add(color);
                colors.Add(color);
                verts.Add(v1);
                verts.Add(v2);
            }

            // Set uvs
            if (i == points.Length - 1)
            {
                Vector2 uvBottom = new Vector2(1, 0);
                Vector2 uvTop = new Vector2(1, 1);
                uv.Add(uvTop);
                uv.Add(uvBottom);
            }
            else
            {
                Vector2 uvBottom = new Vector2(0.5f, 0);
                Vector2 uvTop = new Vector2(0.5f,1);
                uv.Add(uvTop);
                uv.Add(uvBottom);
            }

            // Indices address the previous pair (vertex0, vertex0+1) and this segment's new pair
            // (vertex0+2, vertex0+3). The vertex, uv and color lists must stay in that add order.
            int vertex0 = 2 * (i - 1);
            // Example: for i = 2, vertex0 is 2, giving the triangles (4,5,3) and (4,3,2).
            indices.AddRange(new int[] { vertex0 + 2, vertex0 + 3, vertex0 + 1 });
            indices.AddRange(new int[] { vertex0 + 2, vertex0 + 1, vertex0 });

            verts.Add(v4);
            verts.Add(v3);
            colors.Add(color);
            colors.Add(color);
        }


        // Clearing first drops any data from the previous build before the new lists are assigned.
        m.Clear();
        m.SetVertices(verts);
        m.SetColors(colors);
        m.SetUVs(0, uv);
        m.SetTriangles(indices, 0);
    }

    /// <summary>
    /// Rotates point about pivot by Euler angles; in this class only the Z angle is ever non-zero.
    /// </summary>
    public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
    {
        Vector3 dir = point - pivot; // get point direction relative to pivot
        dir = Quaternion.Euler(angles) * dir; // rotate it
        point = dir + pivot; // calculate rotated point
        return point; // return it
    }
}
