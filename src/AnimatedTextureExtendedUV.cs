using UnityEngine;

/// <summary>
/// Animates a sprite sheet by moving the main texture offset and scale every frame.
/// </summary>
public class AnimatedTextureExtendedUV : MonoBehaviour {
    /// <summary>
    /// The number of columns in the spritesheet
    /// </summary>
    public int colCount = 4;
    /// <summary>
    /// The number of rows in the spritesheet
    /// </summary>
    public int rowCount = 4;

    /// <summary>
    /// The row number to use (0-3 in a 4x4 spritesheet)
    /// </summary>
    public int rowNumber;
    // 0: first row
    // 1: second row
    // 2: ...

    /// <summary>
    /// Thenumber of the column to use (0-3 in a 4x4 spritesheet)
    /// </summary>
    public int colNumber;
    // 0: first Column
    // 1: second Column
    // 2: ...

    /// <summary>
    /// Total number of cells (tiles) in the spritesheet
    /// </summary>
    public int totalCells = 4;

    /// <summary>
    /// The speed of our animation in Frames Per Second
    /// </summary>
    public int fps = 10;

    /// <summary>
    /// The offset of the texture used during rendering
    /// </summary>
    private Vector2 offset;

    private void Update() {
        SetSpriteAnimation(colCount, rowCount, rowNumber, colNumber, totalCells, fps);
    }

    /// <summary>
    /// Cells are counted from the top-left, with colNumber and rowNumber added as starting cell
    /// offsets. Example: a 4x4 sheet at index 5 gives column 1 and row 1, so u = 0.25 and v = 1 -
    /// 0.25 - 0.25 = 0.5.
    /// </summary>
    void SetSpriteAnimation(int colCount, int rowCount, int rowNumber, int colNumber, int totalCells, int fps) {
        // Calculate index
        int index = (int)(Time.time * fps);
        // Repeat when exhausting all cells
        index = index % totalCells;

        // Size of every tile
        float sizeX = 1f / colCount;
        float sizeY = 1f / rowCount;
        Vector2 size = new Vector2(sizeX, sizeY);

        // Split into horizontal and vertical index
        int columnIndex = index % colCount;
        int rowIndex = index / colCount;

        // Build offset
        // v coordinate is the bottom of the image in opengl so we need to invert.
        float u = (columnIndex + colNumber) * size.x;
        float v = 1.0f - size.y - (rowIndex + rowNumber) * size.y;
        Vector2 offset = new Vector2(u, v);

        // Accessing .material makes this renderer use its own copy of the material.
        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", offset);
        GetComponent<Renderer>().material.SetTextureScale("_MainTex", size);
    }
}
