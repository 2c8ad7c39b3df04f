/*
 * Publishes the terrain's height texture, its world-space height range and a displacement setup as
 * global shader properties, so any shader can read terrain height without holding a reference to
 * the terrain. SetupGlobals reads the terrain's current values each time it runs, so later terrain
 * changes are only seen after calling it again. Destroying the component restores fixed defaults
 * through ResetGlobals.
 */
using UnityEngine;

public class TerrainBlender : MonoBehaviour
{
  public TerrainGenerator terrain;
  public Texture2D displacementMap;
  public Vector4 displacementScaleTranslate = new Vector4(1, 1, 0, 0);
  public float displacement = 0.25f;
  public float fadeoutDistance = 0.25f;
  
  public void Initialize()
  {
    SetupGlobals();
  }

  /// <summary>
  /// Globals are shared by every shader, so destroying any one blender resets values another
  /// instance may have set, whether or not Initialize ran here.
  /// </summary>
  protected void OnDestroy()
  {
    ResetGlobals();
  }

  public void SetupGlobals()
  {
    Vector3 terrainPosition = terrain.transform.position;
    float terrainAmplitude = terrain.amplitude;
    float terrainScale = terrain.scale;
    float terrainSize = terrain.size;
    Texture terrainTexture = terrain.GetHeightTexture();

    float terrainHeightMin = -terrainAmplitude;
    float terrainHeightMax = +terrainAmplitude;
    // Local heights span plus or minus amplitude, then get scaled and offset by the terrain's y;
    // amplitude 2, scale 5 and y 10 give min 0 and max 20.
    float globalTerrainHeightMin = (terrainHeightMin * terrainScale) + terrainPosition.y;
    float globalTerrainHeightMax = (terrainHeightMax * terrainScale) + terrainPosition.y;
    
    Debug.Log("Setting terrain blend globals: \n_TerrainHeightMin: " + globalTerrainHeightMin + "\n_TerrainHeightMax: " + globalTerrainHeightMax + "\n_TerrainScale: " + (terrainSize * terrainScale) + "\n_TerrainBumpiness: " + displacement + "\n_TerrainBlendDistance:" + fadeoutDistance);

    Shader.SetGlobalTexture("_TerrainHeightTex", terrainTexture);
    Shader.SetGlobalFloat("_TerrainHeightMin", globalTerrainHeightMin);
    Shader.SetGlobalFloat("_TerrainHeightMax", globalTerrainHeightMax);
    // World-space extent of the terrain, for example size 100 and scale 5 give 500.
    Shader.SetGlobalFloat("_TerrainScale", terrainSize * terrainScale);
    Shader.SetGlobalFloat("_TerrainBumpiness", displacement);
    Shader.SetGlobalTexture("_TerrainBumpTex", displacementMap);
    Shader.SetGlobalVector("_TerrainBumpST", displacementScaleTranslate);
    Shader.SetGlobalFloat("_TerrainBlendDistance", fadeoutDistance);
  }

  /// <summary>
  /// Static because the defaults depend on no instance; textures are cleared and the
  /// scale-translate goes back to identity.
  /// </summary>
  public static void ResetGlobals()
  {
    Debug.Log("Resetting terrain blend globals");
    Shader.SetGlobalTexture("_TerrainHeightTex", null);
    Shader.SetGlobalFloat("_TerrainHeightMin", -50);
    Shader.SetGlobalFloat("_TerrainHeightMax", -50);
    Shader.SetGlobalFloat("_TerrainScale", 10);
    Shader.SetGlobalFloat("_TerrainBumpiness", 1);
    Shader.SetGlobalTexture("_TerrainBumpTex", null);
    Shader.SetGlobalVector("_TerrainBumpST", new Vector4(1, 1, 0, 0));
    Shader.SetGlobalFloat("_TerrainBlendDistance", 0);
  }
}
