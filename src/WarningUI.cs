/*
 * Shows four timed warning labels. Each Show call raises that label's remaining time to at least
 * the given duration, and UpdateUI, which is expected to run once per frame, shows each label
 * while its time is not negative and then counts it down.
 */
using UnityEngine;
using UnityEngine.UI;

public class WarningUI : MonoBehaviour {
    public Text lowAmmoUI;
    public Text outOfAmmoUI;
    public Text reloadingUI;
    public Text coopWaitingUI;

    /// <summary>
    /// Negative infinity means hidden, and subtracting deltaTime keeps it there.
    /// </summary>
    float remainingReloading = -Mathf.Infinity;
    float remainingOutOfAmmo = -Mathf.Infinity;
    float remainingLowAmmo = -Mathf.Infinity;
    float remainingCoopWaiting = -Mathf.Infinity;

    /// <summary>
    /// Visibility is tested before the decrement. Example: ShowReloading(0.5) keeps the label up
    /// until remaining goes below zero, which is roughly 0.5 seconds plus one frame.
    /// </summary>
    public void UpdateUI() {
        // Low ammo
        lowAmmoUI.gameObject.SetActive(remainingLowAmmo >= 0);
        remainingLowAmmo -= Time.deltaTime;

        // Out of ammo
        outOfAmmoUI.gameObject.SetActive(remainingOutOfAmmo >= 0);
        remainingOutOfAmmo -= Time.deltaTime;

        // Reloading
        reloadingUI.gameObject.SetActive(remainingReloading >= 0);
        remainingReloading -= Time.deltaTime;

        // Coop Waiting
        coopWaitingUI.gameObject.SetActive(remainingCoopWaiting >= 0);
        remainingCoopWaiting -= Time.deltaTime;
    }

    public void ShowReloading(float duration) {
        remainingReloading = Mathf.Max(remainingReloading, duration);
    }

    /// <summary>
    /// Shares the out-of-ammo label with ShowOutOfAmmo but changes its text, and hides any low-ammo
    /// warning.
    /// </summary>
    public void ShowExpired(float duration) {
        remainingLowAmmo = -Mathf.Infinity;
        remainingOutOfAmmo = Mathf.Max(remainingOutOfAmmo, duration);
        outOfAmmoUI.text = "Broken!";
    }

    public void ShowOutOfAmmo(float duration) {
        remainingLowAmmo = -Mathf.Infinity;
        remainingOutOfAmmo = Mathf.Max(remainingOutOfAmmo, duration);
        outOfAmmoUI.text = "Out of Ammo!";
    }

    public void ShowLowAmmo(float duration) {
        // A low-ammo warning is ignored while an out-of-ammo warning still has time left.
        if (remainingOutOfAmmo > 0) return;
        remainingLowAmmo = Mathf.Max(remainingLowAmmo, duration);
    }

    public void ShowCoopWaiting(float duration = 1f) {
        remainingCoopWaiting = Mathf.Max(remainingCoopWaiting, duration);
    }

    /// <summary>
    /// The label hides on the next UpdateUI call.
    /// </summary>
    public void ClearCoopWaiting() {
        remainingCoopWaiting = -Mathf.Infinity;
    }
}
