/*
 * Drives the world-map summary shown when a run ends. ShowUI opens the map in view-only mode and
 * marks each area as died-in, visited or unvisited. Unless the game was won, it plays a death or
 * nemesis animation, and it starts a coroutine that reveals stats after a real-time delay. Update
 * advances a wipe timer shared with shaders and plays a sound each time the timer crosses a
 * multiple of two. After the stats are revealed, OnStatsRevealed presents newly unlocked
 * characters, unlocks their items and shows the restart and menu buttons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// World map view displayed on player death.
/// Shows the user's travels and which enemies killed the user in each travel point.
/// </summary>
public class SummaryScreen : MonoBehaviour
{
    public WorldMap map;
    public Transform mapAnchor;
    public AudioEmitter wipeSound;
    public GameObject buttonRoot;
    public DialogController dialogController;
    public GameObject winRoot;

    /// <summary>
    /// Advanced by wipeSpeed per real second and reset to 0 in ShowUI.
    /// </summary>
    private float wipeTimer;
    public float statsRevealDelay = 1;
    public float wipeSpeed = 0.25f;

    protected void Update()
    {
        // One wipe spans 2 timer units. At wipeSpeed 0.25 the timer grows 0.25 per second, so the
        // index changes and the sound plays every 8 real seconds.
        int oldWipeIndex = Mathf.FloorToInt(wipeTimer / 2);
        // Unscaled time keeps the wipe running even when Time.timeScale is zero.
        wipeTimer += Time.unscaledDeltaTime * wipeSpeed;

        int newWipeIndex = Mathf.FloorToInt(wipeTimer / 2);

        // Set as a global shader value, so any material reading _WipeTime follows this timer.
        Shader.SetGlobalFloat("_WipeTime", wipeTimer);

        if (oldWipeIndex != newWipeIndex)
        {
            TryEmitWipeSound();
        }
    }

    private void TryEmitWipeSound()
    {
        if (wipeSound != null)
        {
            wipeSound.Emit();
        }
    }

    public void UpdateUI()
    {
        AreaButton currentButton = this.map.GetCurrentButton();

        List<int> areaRoute = PlaySession.current.GetAreaRoute();

        map.UpdateConnections(areaRoute);

        foreach (AreaButton button in this.map.buttons)
        {
            button.UpdateUI();

            // An area counts as reachable if the map still treats it as alive or if it lies on the
            // travelled route.
            bool reachable = this.map.IsAreaAlive(button) || button.IsOnRoute(areaRoute);

            if (button == currentButton)
            {
                button.SetDied(reachable);
                this.map.MoveUserIcon(button.transform.position);
            }
            else if (areaRoute.Contains(button.GetAreaId()))
            {
                button.SetVisited(reachable);
            }
            else
            {
                button.SetUnvisited(reachable);
            }
        }
    }

    public void ShowUI(bool wonGame)
    {
        gameObject.SetActive(true);

        map.ShowUI(ButtonClicked, mapAnchor);

        // The restart and menu buttons stay hidden until OnStatsRevealed shows them.
        buttonRoot.SetActive(false);

        AreaButton currentButton = map.GetCurrentButton();
        List<int> areaRoute = PlaySession.current.GetAreaRoute();

        foreach (AreaButton button in map.buttons)
        {
            // Only areas on the travelled route show their resource and generic-type markers.
            // Every button is made non-interactive.
            bool onRoute = button.IsOnRoute(areaRoute);
            button.SetResourcesVisible(onRoute);
            button.SetGenericTypesVisible(onRoute);
            button.button.interactable = false;
            button.nemesisIcon.HideUI();
        }

        winRoot.SetActive(wonGame);

        if (!wonGame)
        {
            // On a loss, the user icon plays a nemesis reveal if the current area has a new
            // nemesis, and otherwise the kill animation.
            if (currentButton.HasNewNemesis())
            {
                map.userIcon.iconAnimator.SetTrigger("RevealNemesis");
            }
            else
            {
                map.userIcon.iconAnimator.SetTrigger("KillUser");
            }
        }

        StartCoroutine(RevealStatsDelayed(wonGame));

        IngameUI.current.killerInfoUi.destination = currentButton.ScreenPosition();
        IngameUI.current.killerInfoUi.SetRenderLines(false);
        IngameUI.current.userInfoUi.HideUI();

        UpdateUI();

        // Resetting the timer restarts the wipe from zero. The sound is played here directly
        // because Update only plays it on later index changes.
        wipeTimer = 0;
        TryEmitWipeSound();
    }

    public void HideUI()
    {
        gameObject.SetActive(false);
    }

    private void PlayClickSound()
    {
        if (dialogController.clickSound != null)
        {
            dialogController.clickSound.Emit();
        }
    }

    public void OnClickedRestart()
    {
        PlaySession.current.RestartGame();

        PlayClickSound();
    }

    public void OnClickedMenu()
    {
        PlaySession.current.EndGame();

        PlayClickSound();
    }

    public void ButtonClicked(AreaButton button)
    {
        Debug.LogWarning("Not implemented");
    }

    public void OnClickedStats()
    {
        PlayClickSound();

        IngameUI.current.dialogs.statsDialog.OpenDialog();
    }

    public IEnumerator RevealStatsDelayed(bool wonGame)
    {
        // Real time is used, so the delay still passes while Time.timeScale is zero.
        float start = Time.realtimeSinceStartup;
        float end = start + this.statsRevealDelay;

        while (Time.realtimeSinceStartup < end)
        {
            yield return null;
        }

        AreaButton currentButton = map.GetCurrentButton();
        bool hasNewNemesis = currentButton.HasNewNemesis();
        IngameUI.current.RevealStats(hasNewNemesis, wonGame);
    }

    public void OnStatsRevealed()
    {
        foreach (CharacterClassSetup setup in GameSession.current.settings.playableCharacters)
        {
            if (!setup.IsUnlocked())
            {
                Debug.Log("Character not yet unlocked: " + setup, setup);
                continue;
            }

            string characterId = setup.characterId;

            // The dialog opens and the items are unlocked only when TryAddUnique reports the
            // character ID as newly added.
            if (Persistency.CharactersPresented.TryAddUnique(characterId))
            {
                Debug.Log("Presenting unlocked character: " + setup, setup);

                // If several characters are newly added in one call, the same dialog is opened and
                // set for each of them in turn.
                IngameUI.current.dialogs.characterUnlockDialog.OpenDialog();
                IngameUI.current.dialogs.characterUnlockDialog.SetCharacter(setup);

                TryUnlockItem(setup.heldItem1);
                TryUnlockItem(setup.heldItem2);
                TryUnlockItem(setup.armorItem);
            }
            else
            {
                Debug.Log("Already presented: " + setup, setup);
            }
        }

        buttonRoot.SetActive(true);

        foreach (AreaButton button in map.buttons)
        {
            // Nemesis markers are refreshed last, after the stats reveal, from each area's
            // HasOldNemesis result.
            button.UpdateNemesis(button.HasOldNemesis());
        }
    }

    public static void TryUnlockItem(Item item)
    {
        // A character may lack a held or armor item, so null slots are skipped.
        if (item == null)
        {
            return;
        }

        Persistency.UnlockItem(item);
    }
}
