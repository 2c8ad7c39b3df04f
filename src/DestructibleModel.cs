/*
 * Shows one of several models according to durability: index 0 is active at start and later
 * entries stand for lower durability. NaN durability is logged and ignored.
 */
using UnityEngine;

public class DestructibleModel : MonoBehaviour {

    public GameObject[] models;
    int modelIndex;

    public void Start() {
        for (int i = 0; i < models.Length; i++) {
            models[i].SetActive(i == modelIndex);
        }
    }

    public void TryUpdateModel(float durability) {
        if (!float.IsNaN(durability)) {
            UpdateModel(durability);
        } else {
            Debug.LogWarning("Durability was NaN", this);
        }
    }

    void UpdateModel(float durability) {
        float clampedDurability = Mathf.Clamp01(durability);
        int modelsLength = models.Length;
        int upperIndex = modelsLength - 1;
        // With 4 models, durability 1 picks 0, 0.5 picks 3-2=1, 0.1 picks 2, and only 0 picks the
        // last model.
        int newModelIndex = upperIndex - Mathf.CeilToInt(clampedDurability * upperIndex);
        if (newModelIndex != modelIndex) {
            models[modelIndex].SetActive(false);
            modelIndex = newModelIndex;
            models[modelIndex].SetActive(true);
        }
    }

}
