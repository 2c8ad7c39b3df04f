/*
 * Stores player settings, progress, unlocks and records in Unity PlayerPrefs through small typed
 * wrapper objects, each keyed under a shared prefix and falling back to a default while its key is
 * unset. The component also wraps an EventLog that records player corpses, evolved mutants
 * (nemeses) and crashed pods, caps how many of each are kept, and replays them into the current
 * level: corpses and pods are spawned, and spawned mutants are swapped for nemeses. Per-character
 * counters are created in Initialize from the game settings, so Initialize must run before any
 * character getter or event method. Every wrapper reads and writes PlayerPrefs on each access and
 * caches nothing.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Persistency : MonoBehaviour
{
    /// <summary>
    /// Prepended to every key by PersistentValue's constructor, so "Difficulty" is stored as
    /// "SandWorld:Difficulty"; changing it leaves earlier saved values under keys that nothing
    /// reads.
    /// </summary>
    public static readonly string PlayerPrefPrefix = "SandWorld:";

    /// <summary>
    /// Stored as the enum member's name; the getter throws if the stored name no longer matches a
    /// member of DifficultyLevel.
    /// </summary>
    public static readonly PersistentEnum<PlaySession.DifficultyLevel> Difficulty = new PersistentEnum<PlaySession.DifficultyLevel>("Difficulty", PlaySession.DifficultyLevel.Normal);
    public static readonly PersistentInt LocalUserCount = new PersistentInt("LocalUserCount", 1);
    public static readonly PersistentString JoysticksRegistered = new PersistentString("JoysticksRegistered", string.Empty);

    /// <summary>
    /// Two slots, for local user index 0 and 1; the keys are fixed strings, not built from the
    /// index.
    /// </summary>
    public static readonly PersistentInt[] characterIndices = {
        new PersistentInt("PlayableCharacterIndex0", 0),
        new PersistentInt("PlayableCharacterIndex1", 0)
    };

    /// <summary>
    /// Both session indices read as -1 until a value is first stored.
    /// </summary>
    public static readonly PersistentInt GameSessionIndex = new PersistentInt("GameSessionIndex", -1);

    public static readonly PersistentInt PlaySessionIndex = new PersistentInt("SessionIndex", -1);

    public static readonly PersistentBool CompletedTutorial1 = new PersistentBool("CompletedTutorial1", false);
    public static readonly PersistentBool CompletedTutorial2 = new PersistentBool("CompletedTutorial2", false);

    public static readonly PersistentInt ChangeLogsRead = new PersistentInt("ChangeLogsRead", 0);

    public static readonly PersistentBool JoystickRequested = new PersistentBool("JoystickRequested", false);

    /// <summary>
    /// Unlocks are kept as one string of comma-terminated ids; the default already unlocks two
    /// items, and IsItemUnlocked relies on every id being followed by a comma.
    /// </summary>
    public static readonly PersistentString ItemsUnlocked = new PersistentString("ItemsUnlocked", "Suitcase-Item,Pistol-Item,");
    /// <summary>
    /// Receives the same comma-terminated ids as ItemsUnlocked in UnlockItem, but only for items
    /// unlocked after the defaults.
    /// </summary>
    public static readonly PersistentString NewItemsUnlocked = new PersistentString("NewItemsUnlocked", string.Empty);
    /// <summary>
    /// The getter returns this fallback list whenever the stored string is empty, so it reads as
    /// containing "PlayableCharacter1" until something else is written.
    /// </summary>
    public static readonly PersistentStringList CharactersPresented = new PersistentStringList("CharactersPresented", new List<string>() { "PlayableCharacter1" });
    public static readonly PersistentIntList SamplesUnlocked = new PersistentIntList("SamplesUnlocked", new List<int>());

    public static readonly PersistentInt TotalPoints = new PersistentInt("TotalPoints", 0);
    public static readonly PersistentInt CurrentPoints = new PersistentInt("CurrentPoints", 0);

    /// <summary>
    /// One save slot per local-user count; SavedGame picks between them.
    /// </summary>
    public static readonly PersistentString[] SavedGames =
    {
        new PersistentString("SavedGame0-1", string.Empty),
        new PersistentString("SavedGame1-1", string.Empty),
    };

    /// <summary>
    /// Indexed by LocalUserCount - 1: one user reads "SavedGame0-1" and two users read
    /// "SavedGame1-1"; any stored count other than 1 or 2 throws IndexOutOfRangeException.
    /// </summary>
    public static PersistentString SavedGame { get { return SavedGames[LocalUserCount.value - 1]; } }
    public static bool HasSavedGame()
    {
        // An empty string, which is also the fallback, means there is no saved game for the
        // current user count.
        return SavedGame.value != string.Empty;
    }

    public static readonly PersistentInt BestAreasVisited = new PersistentInt("BestAreasVisited", 0);
    public static readonly PersistentInt BestMutations = new PersistentInt("BestMutations", 0);
    public static readonly PersistentInt BestKills = new PersistentInt("BestKills", 0);
    public static readonly PersistentInt BestExperience = new PersistentInt("BestExperience", 0);
    public static readonly PersistentInt BestPoints = new PersistentInt("BestPoints", 0);

    public static readonly PersistentBool HudVisible = new PersistentBool("HUDVisible", true);
    public static readonly PersistentBool VignetteVisible = new PersistentBool("VignetteVisible", true);
    public static readonly PersistentBool CrosshairVisible = new PersistentBool("CrosshairVisible", true);
    public static readonly PersistentBool ObstacleFade = new PersistentBool("ObstacleFade", true);
    public static readonly PersistentBool PersistentPods = new PersistentBool("PersistentPods", true);
    public static readonly PersistentBool ExperimentalControls = new PersistentBool("ExperimentalControls", false);

    public static readonly PersistentBool IntroHidePod = new PersistentBool("IntroHidePod", false);
    public static readonly PersistentBool IntroHideLogo = new PersistentBool("IntroHideLogo", false);
    public static readonly PersistentBool IntroHideUI = new PersistentBool("IntroHideUI", false);
    public static readonly PersistentBool TutorialHideSigns = new PersistentBool("TutorialHideSigns", false);
    public static readonly PersistentBool CameraHideOverlay = new PersistentBool("CameraHideOverlay", false);

    public static readonly PersistentBool UnlockAll = new PersistentBool("UnlockAll", false);

    public static readonly PersistentBool ShowFPS = new PersistentBool("ShowFPS", false);

    public static readonly PersistentInt CheatItemLevel = new PersistentInt("CheatItemLevel", 0);
    public static readonly PersistentBool CheatItemRusty = new PersistentBool("CheatItemRusty", false);
    public static readonly PersistentInt CheatItemId = new PersistentInt("CheatItem", 0);

    /// <summary>
    /// Read as -1 until a resolution is first stored; IsAssigned tells an unset key apart from a
    /// stored value.
    /// </summary>
    public static readonly PersistentInt resolutionWidth = new PersistentInt("ResolutionWidth", -1);
    public static readonly PersistentInt resolutionHeight = new PersistentInt("ResolutionHeight", -1);
    public static readonly PersistentBool fullscreen = new PersistentBool("Fullscreen", true);

    /// <summary>
    /// Each volume reads as 1 while never stored.
    /// </summary>
    public static readonly PersistentFloat musicVolume = new PersistentFloat("MusicVolume", 1f);
    public static readonly PersistentFloat ambienceVolume = new PersistentFloat("AmbienceVolume", 1f);
    public static readonly PersistentFloat masterVolume = new PersistentFloat("MasterVolume", 1f);
    public static readonly PersistentBool censorshipMode = new PersistentBool("CensorshipMode", false);

    /// <summary>
    /// Event reads, writes, ids and deletes all go through this log; it is initialized on every
    /// Initialize call.
    /// </summary>
    public EventLog eventLog;

    /// <summary>
    /// Guards the one-time filling of the character dictionaries, so a repeated Initialize does not
    /// call Dictionary.Add with keys already present, which would throw ArgumentException.
    /// </summary>
    private bool hasBeenInitialized;
    /// <summary>
    /// Keyed by characterId and filled only by Initialize, so a lookup before it, or for a
    /// character missing from settings.playableCharacters, throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, PersistentInt> characterPoints = new Dictionary<string, PersistentInt>();
    private Dictionary<string, PersistentInt> characterWins = new Dictionary<string, PersistentInt>();
    private Dictionary<string, PersistentInt> characterPlays = new Dictionary<string, PersistentInt>();

    public void Initialize()
    {
        // Runs on every call, unlike the dictionary setup below.
        eventLog.Initialize();

        if (!hasBeenInitialized)
        {
            GameSettings settings = GameSession.current.settings;
            // Each playable character gets three PlayerPrefs-backed counters whose keys embed its
            // characterId; a characterId repeated in the settings would make Add throw.
            foreach (CharacterClassSetup character in settings.playableCharacters)
            {
                string characterId = character.characterId;
                characterPoints.Add(characterId, new PersistentInt("CharacterPoints[" + characterId + "]", 0));
                characterPlays.Add(characterId, new PersistentInt("CharacterPlays{" + characterId + "]", 0));
                characterWins.Add(characterId, new PersistentInt("CharacterWins[" + characterId + "]", 0));
            }
        }

        hasBeenInitialized = true;
    }

    public int GetCharacterPlays(CharacterClassSetup character)
    {
        return characterPlays[character.characterId].value;
    }

    public int IncrementCharacterPlays(CharacterClassSetup character)
    {
        PersistentInt plays = characterPlays[character.characterId];
        // The prefix increment reads the stored value, writes value + 1 back to PlayerPrefs and
        // returns the new count, e.g. 4 stored becomes 5 and 5 is returned.
        return ++plays.value;
    }

    public int GetCharacterPoints(CharacterClassSetup character)
    {
        return characterPoints[character.characterId].value;
    }

    public int GetCharacterWins(CharacterClassSetup character)
    {
        return characterWins[character.characterId].value;
    }

    public void AddCharacterPoints(CharacterClassSetup character, int points)
    {
        // Reads and writes back in one statement; negative points lower the stored total.
        characterPoints[character.characterId].value += points;
    }

    public void IncrementCharacterWins(CharacterClassSetup character)
    {
        characterWins[character.characterId].value++;
    }

    /// <summary>
    /// Tops the log up with generated evolved events until it holds maxEvolved (3 by default) of
    /// them, placing each new one in a different supported area that has no evolved event yet.
    /// </summary>
    public void SaturateEvolvedEvents()
    {
        List<EventLog.LogObject> objects = ReadEventLogObjects();
        GameSettings settings = GameSession.current.settings;

        // Candidates are every area index the nemesis rule allows, which leaves out area 0.
        List<int> supportedAreas = new List<int>();
        for (int a = 0; a < settings.areaSetups.Length; a++)
        {
            if (SupportNemesisInArea(a))
                supportedAreas.Add(a);
        }

        int evolvedCount = 0;

        foreach (EventLog.LogObject logObject in objects)
        {
            EvolvedEvent evolvedEvent = logObject as EvolvedEvent;
            if (evolvedEvent == null)
                continue;

            evolvedCount++;
            // Removing the area of each existing event keeps new events out of areas that already
            // have one; an area not in the list is left as is.
            supportedAreas.Remove(evolvedEvent.areaId);
        }

        // Example: areas 1 to 4 supported and one existing event in area 2 give evolvedCount 1 and
        // candidates {1, 3, 4}, so spawnCount = min(3 - 1, 3) = 2; when evolvedCount reaches
        // maxEvolved the count is zero or negative and nothing is added.
        for (int a = 0, spawnCount = Mathf.Min(maxEvolved - evolvedCount, supportedAreas.Count); a < spawnCount; a++)
        {
            // The int overload of Random.Range excludes its upper bound, so the pick is always a
            // valid index among the remaining candidates.
            int supportedAreaIndex = UnityEngine.Random.Range(0, supportedAreas.Count);
            int areaId = supportedAreas[supportedAreaIndex];
            if (SupportNemesisInArea(areaId))
            {
                // The area's depth selects the entry in settings.difficulties used for the mutant
                // and its items.
                int difficultyIndex = settings.areaSetups[areaId].depth;
                objects.Add(GenerateEvolvedEvent(areaId, difficultyIndex));
                // Removing the used candidate keeps two new events from landing in the same area.
                supportedAreas.RemoveAt(supportedAreaIndex);
            }
            else
            {
                Debug.LogError("Cannot spawn nemesis in area: " + areaId, this);
            }
        }

        // Nothing is persisted until this single write of the whole list.
        WriteEventLogObjects(objects);
    }

    /// <summary>
    /// Builds a generated evolved event for an area: the mutant type and gear come from the
    /// difficulty's first mutant prefab, and the two held items are the best-worth pair among the
    /// gear's two items and up to two random weapons from lower difficulties.
    /// </summary>
    private EvolvedEvent GenerateEvolvedEvent(int areaId, int difficultyIndex)
    {
        PlaySession session = PlaySession.current;
        GameSettings settings = GameSession.current.settings;

        int eventId = NextEventId();
        int sessionIndex = session.GetSessionIndex();

        DifficultySetup difficulty = settings.difficulties[difficultyIndex];

        // Asks the difficulty for one mutant prefab and uses its first entry.
        Transform mutantPrefab = difficulty.GetMutantPrefabs(1)[0];
        AIPlayer mutantPlayer = mutantPrefab.GetComponent<AIPlayer>();
        string mutantType = mutantPlayer.mutantType;
        MutantGear gear = mutantPrefab.GetComponent<AIPlayer>().GetRandomGear();

        // The five weapon resource types are shuffled so that the two extra offhand candidates use
        // different, randomly chosen types.
        List<ResourceType> options = new List<ResourceType>
        {
            ResourceType.WeaponsBullet, ResourceType.WeaponsEnergy, ResourceType.WeaponsExplosive, ResourceType.WeaponsMelee, ResourceType.WeaponsShell
        };
        PlaySession.ShuffleList(options);

        List<HeldItem> offhands = new List<HeldItem>();
        // The extra candidates come from one and two difficulty steps below; at depth 0 or 1 the
        // negative index makes TryGetRandomHeldItemByDifficulty return null, so the list can hold
        // null entries.
        offhands.Add(TryGetRandomHeldItemByDifficulty(difficultyIndex - 1, options[0], true));
        offhands.Add(TryGetRandomHeldItemByDifficulty(difficultyIndex - 2, options[1], true));

        offhands.Add(gear.primaryItem);
        offhands.Add(gear.secondaryItem);

        float bestWorth = float.NaN;
        HeldItem[] optimalWeapons = null;
        // Every unordered pair of the four candidates is scored once: (0,1), (0,2), (0,3), (1,2),
        // (1,3) and (2,3).
        for (int a = 0; a < offhands.Count; a++)
        {
            for (int b = a + 1; b < offhands.Count; b++)
            {
                if (a == b)
                    Debug.LogWarning("Overlap: " + a);

                HeldItem[] weapons = { offhands[a], offhands[b] };
                float worth = MutantBody.ComputeItemsWorth(weapons);
                // The first pair is always taken because optimalWeapons starts null, which also
                // covers bestWorth starting as NaN; after that a pair replaces the best unless it
                // scores lower, so on equal worth the later pair wins.
                if (optimalWeapons != null && bestWorth > worth)
                    continue;

                bestWorth = worth;
                optimalWeapons = weapons;
            }
        }

        HeldItem heldItem1 = optimalWeapons[0];
        HeldItem heldItem2 = optimalWeapons[1];

        ArmorItem armorItem = gear.armorItem;
        CharacterProfile mutantInfo = session.AcquireCharacterInfo();

        Debug.Log("Generated evolved event with areaId: " + areaId + " mutantType: " + mutantType + " heldItem1: " + heldItem1 + " heldItem2: " + heldItem2 + " armorItem: " + armorItem, this);
        return new EvolvedEvent(eventId, areaId, sessionIndex, heldItem1, heldItem2, armorItem, mutantInfo, mutantType, true);
    }

    /// <summary>
    /// Returns the held item behind the difficulty's resource pickup prefab, or null when the index
    /// is negative, the type is Armors, or the pickup, its ItemPickup cast or its prefab's HeldItem
    /// cast is missing; the last three cases also log a warning.
    /// </summary>
    private HeldItem TryGetRandomHeldItemByDifficulty(int difficultyIndex, ResourceType resourceType, bool user)
    {
        if (difficultyIndex < 0)
            return null;

        if (resourceType == ResourceType.Armors)
            return null;

        GameSettings settings = GameSession.current.settings;
        DifficultySetup difficulty = settings.difficulties[difficultyIndex];

        Pickup pickup = difficulty.GetResourcePickupPrefab(resourceType, user);
        if (pickup == null)
        {
            Debug.LogWarning("No Pickup was found for difficulty: " + difficulty + " and resource: " + resourceType, difficulty);
            return null;
        }

        ItemPickup itemPickup = pickup as ItemPickup;
        if (itemPickup == null)
        {
            Debug.LogWarning("Pickup was not a ItemPickup: " + pickup, pickup);
            return null;
        }

        HeldItem heldItem = itemPickup.prefab as HeldItem;
        if (heldItem == null)
        {
            Debug.LogWarning("Prefab was not a heldItem: " + itemPickup.prefab, itemPickup.prefab);
            return null;
        }

        return heldItem;
    }

    /// <summary>
    /// Fisher-Yates shuffle in place: each position from the end swaps with a random position at or
    /// before it; for three items, a = 2 picks b from 0 to 2, then a = 1 picks b from 0 to 1.
    /// </summary>
    protected static void ShuffleList<T>(List<T> list)
    {
        for (int a = list.Count - 1; a > 0; a--)
        {
            int b = Random.Range(0, a + 1);
            T value = list[a];
            list[a] = list[b];
            list[b] = value;
        }
    }

    /// <summary>
    /// Area 0 and negative indices never get a nemesis, and every positive index does; both
    /// generated and logged evolved events use this rule.
    /// </summary>
    public static bool SupportNemesisInArea(int areaId)
    {
        if (areaId <= 0)
            return false;
        return true;
    }

    /* Logging functions: *************************************************************************/

    public int maxEvolved = 3;
    /// <summary>
    /// Caps on the corpse events (here) and pod events (next) kept in the log; maxEvolved above
    /// caps evolved events in the same way.
    /// </summary>
    public int maxCorpses = 3;
    public int maxPods = 16;

    /** Record a user death event. */
    public CorpseEvent LogUserDeath(UserPlayer user)
    {
        // Deaths in area 0 or a negative area are not recorded and return null.
        int areaId = PlaySession.current.progression.currentAreaIndex;

        if (areaId <= 0)
            return null;

        CorpseEvent corpseEvent = new CorpseEvent(NextEventId(), user);
        List<EventLog.LogObject> objects = eventLog.ReadEventLogObjects();
        // Trims the existing corpse events to maxCorpses - 1, leaving room for the one appended
        // next.
        objects = EventLog.TrimFromEnd<CorpseEvent>(objects, maxCorpses - 1);
        objects.Add(corpseEvent);
        eventLog.WriteEventLogObjects(objects);
        return corpseEvent;
    }

    /** Update events to reflect one mutant evolving.*/
    public EvolvedEvent LogMutantEvolving(Player killer)
    {
        // Records only a kill by a non-boss AI mutant in a supported area; any other killer
        // returns null and leaves the log untouched.
        PlaySession session = PlaySession.current;
        int areaId = session.progression.currentAreaIndex;
        if (!SupportNemesisInArea(areaId))
            return null;

        AIPlayer mutant = killer as AIPlayer;
        if (mutant == null)
            return null;

        if (mutant.boss)
            return null;
        EvolvedEvent evolvedEvent = new EvolvedEvent(NextEventId(), mutant);
        List<EventLog.LogObject> objects = ReadEventLogObjects();

        // A nemesis that kills again replaces its own earlier event: exactly one event with its
        // nemesis id is expected, and any other count is logged as an error without stopping.
        if (mutant.IsNemesis())
        {
            int nemesisId = mutant.GetNemesisId();
            int removeCount = objects.RemoveAll(logObject => logObject.eventId == nemesisId);
            if (removeCount != 1)
            {
                Debug.LogError("Removed incorrect number of events: " + removeCount, mutant);
            }
        }

        // Dropping every evolved event in the current area keeps at most one per area, so the new
        // event replaces the area's previous nemesis.
        objects.RemoveAll(logObject => IsEvolveEventInArea(logObject, areaId));
        // Then trims the remaining evolved events to maxEvolved - 1, so the appended one brings
        // the total to at most maxEvolved.
        objects = EventLog.TrimFromEnd<EvolvedEvent>(objects, maxEvolved - 1);

        objects.Add(evolvedEvent);
        WriteEventLogObjects(objects);

        return evolvedEvent;
    }

    /// <summary>
    /// True only for evolved events whose area matches; every other event type gives false.
    /// </summary>
    private bool IsEvolveEventInArea(EventLog.LogObject logObject, int areaId)
    {
        EvolvedEvent evolvedEvent = logObject as EvolvedEvent;
        return evolvedEvent != null && evolvedEvent.areaId == areaId;
    }

    /// <summary>
    /// Records a crashed pod only while the PersistentPods option is on.
    /// </summary>
    public void OnPodCrashed(CrashPod pod)
    {
        if (!PersistentPods.value)
            return;

        List<EventLog.LogObject> objects = ReadEventLogObjects();
        int numPodEvents = 0;
        foreach (EventLog.LogObject logObject in objects)
        {
            if (logObject is PodEvent)
            {
                numPodEvents++;
            }
        }

        // Above the cap the log is trimmed to maxPods pod events without recording the new pod;
        // below it the pod is appended; at exactly maxPods nothing is written. With maxPods 16, 15
        // logged pods become 16, and the next crash adds nothing.
        if (numPodEvents > maxPods)
        {
            objects = EventLog.TrimFromStart<PodEvent>(objects, maxPods);
            WriteEventLogObjects(objects);
        }
        else if (numPodEvents < maxPods)
        {
            objects.Add(new PodEvent(NextEventId(), pod));
            WriteEventLogObjects(objects);
        }
    }

    /* Gameplay code: *****************************************************************************/

    /** Erase all saved game data. */
    public void DeleteData()
    {
        Debug.LogWarning("Deleting all data");

        // PlayerPrefs.DeleteAll removes every key, including those outside the SandWorld: prefix,
        // so every persistent value reads its fallback afterwards; the event log is cleared
        // separately.
        PlayerPrefs.DeleteAll();
        eventLog.DeleteData();
    }

    /// <summary>
    /// Removes from the given list each profile used by an evolved event in the log; List.Remove
    /// drops only the first equal entry per event, and the log itself is not changed.
    /// </summary>
    public void RemovePersistentCharacterInfos(List<CharacterProfile> profiles)
    {
        List<EventLog.LogObject> objects = ReadEventLogObjects();
        foreach (EventLog.LogObject logObject in objects)
        {
            EvolvedEvent evolvedEvent = logObject as EvolvedEvent;
            if (evolvedEvent == null)
                continue;

            profiles.Remove(evolvedEvent.mutantInfo);
        }
    }

    /** Iterate over all events in the EventLog that are of a particular type. */
    public IEnumerable<T> IterateEvents<T>() where T : EventLog.LogObject
    {
        // Lazy: the log is read when enumeration begins, not when this method is called.
        foreach (EventLog.LogObject logObject in ReadEventLogObjects())
        {
            T castLogObject = logObject as T;
            if (castLogObject != null)
                yield return castLogObject;
        }
    }

    /** Determine the nemesis for an area. */
    public EvolvedEvent GetNemesis(int areaId)
    {
        // Returns the first evolved event in log order for the area that is not marked generated;
        // generated events are skipped even when they are present.
        foreach (EventLog.LogObject logObject in ReadEventLogObjects())
        {
            EvolvedEvent evolvedEvent = logObject as EvolvedEvent;
            if (evolvedEvent == null)
                continue;

            if (evolvedEvent.areaId != areaId)
                continue;

            if (evolvedEvent.generated)
                continue;

            return evolvedEvent;
        }

        return null;
    }

    /// <summary>
    /// Same test as GetNemesis returning a non-null event.
    /// </summary>
    public bool HasNemesis(int areaId)
    {
        foreach (EventLog.LogObject logObject in ReadEventLogObjects())
        {
            EvolvedEvent evolvedEvent = logObject as EvolvedEvent;
            if (evolvedEvent == null)
                continue;

            if (evolvedEvent.areaId != areaId)
                continue;

            if (evolvedEvent.generated)
                continue;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Matches on both area and session index, whether the event is generated or not.
    /// </summary>
    public bool HasEvolvedEvent(int areaId, int sessionId)
    {
        foreach (EventLog.LogObject logObject in ReadEventLogObjects())
        {
            EvolvedEvent evolvedEvent = logObject as EvolvedEvent;
            if (evolvedEvent == null)
                continue;

            if (evolvedEvent.areaId != areaId)
                continue;

            if (evolvedEvent.sessionIndex != sessionId)
                continue;

            return true;
        }

        return false;
    }

    public void ApplyEvolvedEvents(MutantSpawner spawner)
    {
        List<AIPlayer> enemies = new List<AIPlayer>();
        // Enemies are collected in the spawner's order, so index i in enemies matches index i of
        // GetSpawned for the write-back below.
        foreach (Transform spawned in spawner.GetSpawned())
            enemies.Add(spawned.GetComponent<AIPlayer>());

        ApplyEvolvedEvents(enemies);
        // The spawner tracks the nemeses that took its mutants' places, so UnspawnAll takes them too.
        for (int i = 0; i < enemies.Count; i++)
            spawner.GetSpawned()[i] = enemies[i].transform;
    }

    /** Apply the mutants' nemesis information: clothing, items and name.*/
    public void ApplyEvolvedEvents(List<AIPlayer> enemies)
    {
        // Every evolved event for the current area, generated or not, is applied in log order,
        // each to the next shuffled mutant.
        PlaySession session = PlaySession.current;
        int areaId = session.progression.currentAreaIndex;

        // The list is copied so the caller's list keeps its order (each nemesis takes its mutant's
        // place there). The shuffle spreads the nemeses over random spawned mutants.
        List<AIPlayer> shuffledEnemies = new List<AIPlayer>(enemies);
        ShuffleList(shuffledEnemies);

        int mutantIndex = 0;
        foreach (EventLog.LogObject logObject in ReadEventLogObjects())
        {
            EvolvedEvent evolvedEvent = logObject as EvolvedEvent;
            if (evolvedEvent == null || evolvedEvent.areaId != areaId)
                continue;

            // Once every enemy has been used, any remaining events for the area are logged and
            // skipped; three events and two enemies leave the third unapplied.
            if (mutantIndex < 0 || mutantIndex >= shuffledEnemies.Count)
            {
                Debug.LogWarning("Could not find mutant to evolve: " + evolvedEvent);
                continue;
            }

            AIPlayer mutant = shuffledEnemies[mutantIndex];

            // IndexOf finds the mutant's slot in the caller's list, and that slot takes the
            // nemesis returned by ReplaceWithNemesis.
            enemies[enemies.IndexOf(mutant)] = mutant.ReplaceWithNemesis(evolvedEvent);
            mutantIndex++;
        }
    }

    /// <summary>
    /// Returns the index of the first enemy with the given mutant type, or -1 when none matches.
    /// </summary>
    private int FindMutantOfType(string mutantType, IList<AIPlayer> enemies)
    {
        for (int a = 0; a < enemies.Count; a++)
        {
            AIPlayer enemy = enemies[a];
            if (enemy.mutantType == mutantType)
                return a;
        }
        return -1;
    }

    public bool HasCorpseEvent(int areaId)
    {
        foreach (EventLog.LogObject logObject in ReadEventLogObjects())
        {
            CorpseEvent corpseEvent = logObject as CorpseEvent;
            if (corpseEvent == null)
                continue;

            if (corpseEvent.areaId != areaId)
                continue;

            return true;
        }

        return false;
    }

    /** Apply the positions and clothes of previous playable characters.*/
    public void ApplyCorpseEvents()
    {
        // Spawns each corpse logged for the current area into the current level, in log order.
        Level level = Level.current;
        PlaySession session = PlaySession.current;
        int areaId = session.progression.currentAreaIndex;

        foreach (EventLog.LogObject logObject in ReadEventLogObjects())
        {
            CorpseEvent corpseEvent = logObject as CorpseEvent;
            if (corpseEvent == null || corpseEvent.areaId != areaId)
                continue;

            level.SpawnCorpse(corpseEvent);
        }
    }

    /// <summary>
    /// Returns true as soon as any pod event is found in the log.
    /// </summary>
    public bool HasPodEvent(int areaId)
    {
        foreach (EventLog.LogObject logObject in ReadEventLogObjects())
        {
            PodEvent podEvent = logObject as PodEvent;
            if (podEvent == null)
                continue;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Spawns every pod event in the log into the current level.
    /// </summary>
    public void ApplyPodEvents()
    {
        Level level = Level.current;
        foreach (EventLog.LogObject logObject in ReadEventLogObjects())
        {
            PodEvent podEvent = logObject as PodEvent;
            if (podEvent == null)
                continue;

            level.SpawnPod(podEvent);
        }
    }


    /** Unlock an item if it is not unlocked yet. */
    public static void UnlockItem(Item item)
    {
        // Rusty items return before the achievement notice and are never added to the unlock
        // strings.
        if (item.rusty)
            return;

        string unlockId = item.unlockId;
        // The achievement hook runs on every call for a non-rusty item, including items already
        // unlocked.
        GameSession.current.achievements.OnItemUnlocked(unlockId);

        // While UnlockAll is set this is always true, so nothing is appended during that time.
        bool alreadyUnlocked = IsItemUnlocked(unlockId);

        if (!alreadyUnlocked)
        {
            // Each id is appended with a trailing comma to both strings; unlocking "X" turns
            // "Suitcase-Item,Pistol-Item," into "Suitcase-Item,Pistol-Item,X,".
            ItemsUnlocked.value += unlockId + ",";
            NewItemsUnlocked.value += unlockId + ",";
        }
    }

    public static bool IsItemUnlocked(string unlockId)
    {
        if (UnlockAll.value)
            return true;
        // A substring test on the id plus a comma; "Pistol-Item" matches in the default
        // "Suitcase-Item,Pistol-Item,".
        return ItemsUnlocked.value.Contains(unlockId + ",");
    }

    /** Remove an event. */
    public void RemoveEvent(int eventId)
    {
        eventLog.RemoveEvent(eventId);
    }
    private List<EventLog.LogObject> ReadEventLogObjects()
    {
        return eventLog.ReadEventLogObjects();
    }
    public void WriteEventLogObjects(List<EventLog.LogObject> objects)
    {
        eventLog.WriteEventLogObjects(objects);
    }

    // Generate a new, non-repeated id for a event
    private int NextEventId()
    {
        return eventLog.NextEventId();
    }

    /*** Persistent value objects: **************************************************************/

    // A value that will be saved in the PlayerPrefs between session
    public abstract class PersistentValue
    {
        /// <summary>
        /// Full PlayerPrefs key, already carrying the prefix.
        /// </summary>
        protected string key;

        public PersistentValue(string key)
        {
            this.key = Persistency.PlayerPrefPrefix + key;
        }

        /// <summary>
        /// Deleting the key makes later reads return the fallback again.
        /// </summary>
        public void Reset()
        {
            PlayerPrefs.DeleteKey(key);
        }

        /// <summary>
        /// True once a value has been written, even if that value equals the fallback.
        /// </summary>
        public bool IsAssigned()
        {
            return PlayerPrefs.HasKey(key);
        }
    }

    // A PersistentValue that stores an integer
    public class PersistentInt : PersistentValue
    {
        public int fallback;

        public PersistentInt(string key, int fallback)
            : base(key)
        {
            this.fallback = fallback;
        }

        /// <summary>
        /// Every get and set goes straight to PlayerPrefs with nothing cached, so two wrappers
        /// built with the same key share one value.
        /// </summary>
        public int value
        {
            get { return PlayerPrefs.GetInt(key, fallback); }
            set { PlayerPrefs.SetInt(key, value); }
        }
    }

    public class PersistentFloat : PersistentValue
    {
        public float fallback;

        public PersistentFloat(string key, float fallback)
            : base(key)
        {
            this.fallback = fallback;
        }

        public float value
        {
            get { return PlayerPrefs.GetFloat(key, fallback); }
            set { PlayerPrefs.SetFloat(key, value); }
        }
    }

    public class PersistentString : PersistentValue
    {
        public string fallback;

        public PersistentString(string key, string fallback)
            : base(key)
        {
            this.fallback = fallback;
        }

        public string value
        {
            get { return PlayerPrefs.GetString(key, fallback); }
            set { PlayerPrefs.SetString(key, value); }
        }
    }

    public class PersistentBool : PersistentValue
    {
        /// <summary>
        /// The bool fallback is kept as the int 1 or 0 so it can be passed to PlayerPrefs.GetInt.
        /// </summary>
        public int fallback;

        public PersistentBool(string key, bool fallback)
            : base(key)
        {
            this.fallback = fallback ? 1 : 0;
        }

        public bool value
        {
            // Any stored int above zero reads as true; 0 and negative values read as false.
            get { return PlayerPrefs.GetInt(key, fallback) > 0; }
            set { PlayerPrefs.SetInt(key, value ? 1 : 0); }
        }
    }

    public class PersistentIntList : PersistentList<int>
    {
        public PersistentIntList(string key, IList<int> fallback)
            : base(key, fallback)
        {
        }

        /// <summary>
        /// Each int becomes its decimal string; the base class then joins [3, 7] into "3,7".
        /// </summary>
        protected override IList<string> Serialize(IList<int> objects)
        {
            string[] strings = new string[objects.Count];
            for (int a = 0; a < strings.Length; a++)
                strings[a] = System.Convert.ToString(objects[a]);
            return strings;
        }

        /// <summary>
        /// Convert.ToInt32 throws FormatException on a piece that is not an integer.
        /// </summary>
        protected override IList<int> Deserialize(IList<string> strings)
        {
            int[] objects = new int[strings.Count];
            for (int a = 0; a < objects.Length; a++)
                objects[a] = System.Convert.ToInt32(strings[a]);
            return objects;
        }
    }

    public class PersistentStringList : PersistentList<string>
    {
        public PersistentStringList(string key, IList<string> fallback)
            : base(key, fallback)
        {
        }

        /// <summary>
        /// Strings pass through unchanged in both directions.
        /// </summary>
        protected override IList<string> Serialize(IList<string> objects)
        {
            return objects;
        }

        protected override IList<string> Deserialize(IList<string> strings)
        {
            return strings;
        }
    }

    public abstract class PersistentList<T> : PersistentValue
    {
        private static readonly char separator = ',';
        public IList<T> fallback;

        public PersistentList(string key, IList<T> fallback) : base(key)
        {
            this.fallback = fallback;
        }

        public IList<T> value
        {
            get
            {
                // An absent key and a stored empty string are both treated as unset.
                string content = PlayerPrefs.GetString(key, string.Empty);
                // The fallback list object itself is returned, not a copy; writing an empty list
                // stores "" and so reads back as the fallback, e.g. CharactersPresented emptied
                // still reads {"PlayableCharacter1"}.
                if (content == string.Empty)
                    return fallback;
                // Splitting on the comma yields one string per element, which Deserialize converts
                // back to T.
                string[] split = content.Split(PersistentList<T>.separator);
                return Deserialize(split);
            }
            set
            {
                IList<string> serialized = Serialize(value);
                // string.Join places the separator only between elements, so [3, 7] is stored as
                // "3,7" with no trailing comma, unlike ItemsUnlocked.
                string toSet = string.Join(separator.ToString(), serialized.ToArray());
                PlayerPrefs.SetString(key, toSet);
            }
        }

        // Returns true if the item was added
        public bool TryAddUnique(T item)
        {
            // Inefficient, but it should be OK since lists are small

            if (value.Contains(item))
                return false;

            // Copies the current list (another PlayerPrefs read and parse), appends the item and
            // writes the whole list back through the setter.
            IList<T> updated = new List<T>(value);
            updated.Add(item);
            value = updated;
            return true;
        }

        protected abstract IList<string> Serialize(IList<T> objects);
        protected abstract IList<T> Deserialize(IList<string> strings);
    }


    /** Persisted value that interacts with an enum. */
    public class PersistentEnum<T> : PersistentValue
    {
        public string fallback;

        /// <summary>
        /// Keeps the fallback as its name string so it can serve as the PlayerPrefs default.
        /// </summary>
        public PersistentEnum(string key, T fallback) : base(key)
        {
            this.fallback = fallback.ToString();
        }

        public T value
        {
            get
            {
                string name = PlayerPrefs.GetString(key, fallback);
                // Enum.IsDefined with a string compares names exactly, case included; a stored
                // name that is not a member of T throws UnityException instead of returning the
                // fallback.
                if (System.Enum.IsDefined(typeof(T), name))
                    return (T)System.Enum.Parse(typeof(T), name);
                else
                    throw new UnityEngine.UnityException("Unknown enum name: " + name);
            }
            set
            {
                // Stores the member name from ToString, which the getter parses back.
                string name = value.ToString();
                PlayerPrefs.SetString(key, name);
            }
        }
    }
}
