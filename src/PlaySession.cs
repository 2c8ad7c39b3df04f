using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

/// <summary>
/// One run of the game, from the new game (or the continued one) to its end. MainMenu spawns it
/// from a prefab; it outlives the area scenes, keeps the users between areas, and holds the
/// route, the draws of each area's resource and generic crates, the counters and the cheats.
/// </summary>
public class PlaySession : MonoBehaviour
{
	public static PlaySession current;

	public enum DifficultyLevel
	{
		Easy,
		Normal,
	}

	/// <summary>
	/// The kinds of generic crate contents an area can hold; None marks an empty slot.
	/// </summary>
	public enum GenericType
	{
		None,
		Health,
		Ammo,
		Armor,
	}

	[Serializable]
	public class Progression
	{
		public int currentAreaIndex;
		public int areasPlayed;
		/// <summary>
		/// The areas visited so far, in order, the current one last.
		/// </summary>
		public List<int> route = new List<int>();
		public float timeOfDay;
		public float playtime;
		public int experience;
		public int level;
		/// <summary>
		/// Set while the next level has to create its users instead of restoring the carried ones.
		/// </summary>
		public bool intializeUsers = true;
	}

	[Serializable]
	public class Statistics
	{
		public int enemyKills;
		public float damageInflicted;
		public int weaponUses;
		public int mutations;
	}

	[Serializable]
	public class Cheating
	{
		public bool cheated;
		public bool ammoCheating;
		public bool mutationCheating;
		public bool spectatorCheating;
	}

	[Header("Difficulty")]
	public DifficultySetup[] easyDifficulties;
	public DifficultySetup[] normalDifficulties;

	public Progression progression = new Progression();
	public Statistics statistics = new Statistics();
	public Cheating cheating = new Cheating();

	/// <summary>
	/// The users carried from the completed area to the next, by user index.
	/// </summary>
	public UserPlayer[] users = new UserPlayer[0];
	public bool continuedSession;

	private DifficultyLevel difficulty;
	private int sessionIndex;
	private int localUserCount;
	private bool gameOver;
	private ResourceType[] areaResources;
	private GenericType[][] areaGenericTypes;
	private List<CharacterProfile> availableCharacterInfos;
	private List<byte[]> savedUserStates;

	private static GameSettings profilesSettings;
	private static List<CharacterProfile> characterInfos;

	private static GameSettings settings
	{
		get { return GameSession.current.settings; }
	}

	/// <summary>
	/// Outside play mode Awake may not have run, so the scene is searched.
	/// </summary>
	public static PlaySession Instance()
	{
		if (current == null && !Application.isPlaying)
		{
			current = FindObjectOfType<PlaySession>();
		}
		if (current == null)
		{
			Debug.LogError("No play session");
		}
		return current;
	}

	/// <summary>
	/// Fisher-Yates shuffle; the int Random.Range excludes its maximum, so a + 1 lets an element
	/// stay in place.
	/// </summary>
	public static void ShuffleList<T>(List<T> list)
	{
		for (int a = list.Count - 1; a > 0; a--)
		{
			int b = UnityEngine.Random.Range(0, a + 1);
			T value = list[a];
			list[a] = list[b];
			list[b] = value;
		}
	}

	/// <summary>
	/// A new session replaces the one before it, users it still carries included.
	/// </summary>
	protected void Awake()
	{
		if (current != null && current != this)
		{
			Destroy(current.gameObject);
		}
		current = this;
		DontDestroyOnLoad(gameObject);
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	/// <summary>
	/// The new game is drawn here rather than in Awake, so a LoadSession right after spawning
	/// uses no new session index.
	/// </summary>
	protected void Start()
	{
		if (!continuedSession)
		{
			NewGame();
		}
	}

	protected void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
		if (current == this)
		{
			current = null;
		}
	}

	protected void Update()
	{
		if (Level.current != null && !gameOver)
		{
			progression.playtime += Time.deltaTime;
		}
	}

	#region Game

	/// <summary>
	/// Starts at area 0 with the local user count and the difficulty chosen in the menu, a new
	/// session index, and a fresh draw of every area's resource and generic crates.
	/// </summary>
	private void NewGame()
	{
		DestroyCarriedUsers();

		progression = new Progression();
		progression.route.Add(0);
		statistics = new Statistics();
		cheating = new Cheating();
		continuedSession = false;
		gameOver = false;

		difficulty = Persistency.Difficulty.value;
		ApplyDifficulty();
		localUserCount = Persistency.LocalUserCount.value;
		sessionIndex = ++Persistency.PlaySessionIndex.value;

		DrawAreas();
		DrawCharacterInfos();
		GameSession.current.persistency.SaturateEvolvedEvents();
	}

	/// <summary>
	/// Resources are dealt from a shuffled copy of the settings' list to the areas that hold one,
	/// so they spread evenly; the other areas get Undefined. Each generic crate slot gets a type
	/// drawn from the settings' list.
	/// </summary>
	private void DrawAreas()
	{
		GameSettings.AreaSetup[] setups = settings.areaSetups;
		areaResources = new ResourceType[setups.Length];
		areaGenericTypes = new GenericType[setups.Length][];

		var resources = new List<ResourceType>(settings.areaResourceTypes);
		ShuffleList(resources);
		int dealt = 0;

		for (int a = 0; a < setups.Length; a++)
		{
			areaResources[a] = ResourceType.Undefined;
			if (setups[a].resource && resources.Count > 0)
			{
				areaResources[a] = resources[dealt++ % resources.Count];
			}

			List<GenericType> genericTypes = settings.areaGenericTypes;
			areaGenericTypes[a] = new GenericType[genericTypes.Count > 0 ? setups[a].genericCrates : 0];
			for (int i = 0; i < areaGenericTypes[a].Length; i++)
			{
				areaGenericTypes[a][i] = genericTypes[UnityEngine.Random.Range(0, genericTypes.Count)];
			}
		}
	}

	/// <summary>
	/// Profiles already carried by nemeses stay out of the draw, so no two mutants share a name.
	/// </summary>
	private void DrawCharacterInfos()
	{
		availableCharacterInfos = new List<CharacterProfile>(GetCharacterInfos());
		GameSession.current.persistency.RemovePersistentCharacterInfos(availableCharacterInfos);
		ShuffleList(availableCharacterInfos);
	}

	/// <summary>
	/// The profiles are made once for the settings, so the event log's nemeses and every session
	/// share the same instances.
	/// </summary>
	private static List<CharacterProfile> GetCharacterInfos()
	{
		if (characterInfos == null || profilesSettings != settings)
		{
			profilesSettings = settings;
			characterInfos = new List<CharacterProfile>();
			foreach (CharacterProfileSetup setup in settings.characterSetups)
			{
				characterInfos.Add(setup.CreateProfile());
			}
		}
		return characterInfos;
	}

	private void ApplyDifficulty()
	{
		DifficultySetup[] difficulties = difficulty == DifficultyLevel.Easy ? easyDifficulties : normalDifficulties;
		if (difficulties.Length > 0)
		{
			settings.difficulties = difficulties;
		}
	}

	private void DestroyCarriedUsers()
	{
		foreach (UserPlayer user in users)
		{
			if (user != null && user.transform.parent == transform)
			{
				Destroy(user.gameObject);
			}
		}
		users = new UserPlayer[0];
	}

	public void LoadCurrentArea()
	{
		int areaIndex = progression.currentAreaIndex;
		// The first area is the tutorial's until its last part is done.
		AreaInfo area = areaIndex == 0 && !Persistency.CompletedTutorial2.value ? settings.tutorialInfo : GetAreaInfo(areaIndex);
		string sceneName = area.GetSceneName();
		Debug.Log("Loading area " + areaIndex + ": " + sceneName, this);

		if (IngameUI.current != null)
		{
			IngameUI.current.LoadArea(sceneName, areaIndex);
		}
		else
		{
			SceneManager.LoadScene(sceneName);
		}
	}

	public void TravelToArea(int areaId)
	{
		progression.currentAreaIndex = areaId;
		progression.route.Add(areaId);
		progression.areasPlayed++;
		continuedSession = false;
		LoadCurrentArea();
	}

	/// <summary>
	/// Keeps the user, and the time of day, for the next area; Level.RestoreUsers brings them back.
	/// In the last area the run is won instead.
	/// </summary>
	public void OnUserCompletedLevel(UserPlayer user)
	{
		progression.timeOfDay = Level.current.world.timeCycle.time;

		if (IsFinalArea(progression.currentAreaIndex))
		{
			GameSession.current.persistency.IncrementCharacterWins(user.characterClass);
			if (!gameOver)
			{
				gameOver = true;
				RecordResults(Level.current.users, true);
			}
			return;
		}

		int index = user.GetUserIndex();
		if (users.Length != localUserCount)
		{
			users = new UserPlayer[localUserCount];
		}
		users[index] = user;
		user.transform.SetParent(transform, true);
		user.gameObject.SetActive(false);
		progression.intializeUsers = false;
	}

	/// <summary>
	/// The final area is the deepest one of the route's settings.
	/// </summary>
	private bool IsFinalArea(int areaId)
	{
		int maxDepth = 0;
		foreach (GameSettings.AreaSetup setup in settings.areaSetups)
		{
			maxDepth = Mathf.Max(maxDepth, setup.depth);
		}
		return settings.areaSetups[areaId].depth == maxDepth;
	}

	public void OnGameOver(Player killer, UserPlayer[] users)
	{
		if (gameOver)
		{
			return;
		}
		gameOver = true;
		// No pause dialog while the kill cam runs; IngameUI.OnDeathCamEnded allows it again.
		if (IngameUI.current != null) IngameUI.current.dialogs.controller.canShowFallbackDialog = false;
		RecordResults(users, false);
	}

	/// <summary>
	/// Points are the experience of the run; they go to the totals and to each user's character,
	/// and the bests keep the higher values.
	/// </summary>
	private void RecordResults(UserPlayer[] users, bool won)
	{
		Persistency persistency = GameSession.current.persistency;
		int points = progression.experience;

		Persistency.TotalPoints.value += points;
		Persistency.CurrentPoints.value += points;
		foreach (UserPlayer user in users)
		{
			persistency.AddCharacterPoints(user.characterClass, points);
		}

		KeepBest(Persistency.BestAreasVisited, progression.route.Count);
		KeepBest(Persistency.BestMutations, statistics.mutations);
		KeepBest(Persistency.BestKills, statistics.enemyKills);
		KeepBest(Persistency.BestExperience, progression.experience);
		KeepBest(Persistency.BestPoints, points);
		PlayerPrefs.Save();
		if (SteamManager.Initialized)
			SteamManager.current.UploadScores(points, statistics.enemyKills, progression.playtime, won);
	}

	private static void KeepBest(Persistency.PersistentInt best, int value)
	{
		best.value = Mathf.Max(best.value, value);
	}

	public bool IsGameOver()
	{
		return gameOver;
	}

	/// <summary>
	/// A new run in this session, with new users, from the first area.
	/// </summary>
	public void RestartGame()
	{
		Debug.Log("Restarting game", this);
		NewGame();
		LoadCurrentArea();
	}

	/// <summary>
	/// Back to the menu; the session stays until the next one replaces it, as the in-game UI
	/// reads it while the menu loads.
	/// </summary>
	public void EndGame()
	{
		Debug.Log("Ending game", this);
		DestroyCarriedUsers();
		IngameUI.current.LoadMenu(settings.menuSceneName);
	}

	#endregion

	#region Save

	/// <summary>
	/// Writes the run into the saved game slot of the local user count: the session, the draws
	/// of the areas, the counters and each user's equipment, mutations and health.
	/// </summary>
	public void SaveSession()
	{
		var stream = new MemoryStream();
		var writer = new BinaryWriter(stream);

		writer.Write((int)difficulty);
		writer.Write(sessionIndex);
		writer.Write(localUserCount);

		writer.Write(progression.currentAreaIndex);
		writer.Write(progression.areasPlayed);
		WriteInts(writer, progression.route);
		writer.Write(progression.timeOfDay);
		writer.Write(progression.playtime);
		writer.Write(progression.experience);
		writer.Write(progression.level);

		writer.Write(statistics.enemyKills);
		writer.Write(statistics.damageInflicted);
		writer.Write(statistics.weaponUses);
		writer.Write(statistics.mutations);
		writer.Write(cheating.cheated);

		writer.Write(areaResources.Length);
		for (int a = 0; a < areaResources.Length; a++)
		{
			writer.Write((int)areaResources[a]);
			writer.Write(areaGenericTypes[a].Length);
			foreach (GenericType genericType in areaGenericTypes[a])
			{
				writer.Write((int)genericType);
			}
		}

		UserPlayer[] levelUsers = Level.current.users;
		writer.Write(levelUsers.Length);
		foreach (UserPlayer user in levelUsers)
		{
			var userStream = new MemoryStream();
			user.equipment.WriteEquipmentState(userStream);
			user.mutations.WriteMutationsState(userStream);
			new BinaryWriter(userStream).Write(user.destructible.health.value);
			byte[] bytes = userStream.ToArray();
			writer.Write(bytes.Length);
			writer.Write(bytes);
		}

		writer.Flush();
		Persistency.SavedGame.value = Convert.ToBase64String(stream.ToArray());
		PlayerPrefs.Save();
		Debug.Log("Saved session in area " + progression.currentAreaIndex, this);
	}

	/// <summary>
	/// Continues the saved run. The next level creates its users and they get their saved state
	/// once its scene has loaded.
	/// </summary>
	public void LoadSession()
	{
		var reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(Persistency.SavedGame.value)));

		difficulty = (DifficultyLevel)reader.ReadInt32();
		ApplyDifficulty();
		sessionIndex = reader.ReadInt32();
		localUserCount = reader.ReadInt32();

		progression = new Progression();
		progression.currentAreaIndex = reader.ReadInt32();
		progression.areasPlayed = reader.ReadInt32();
		progression.route = ReadInts(reader);
		progression.timeOfDay = reader.ReadSingle();
		progression.playtime = reader.ReadSingle();
		progression.experience = reader.ReadInt32();
		progression.level = reader.ReadInt32();

		statistics = new Statistics();
		statistics.enemyKills = reader.ReadInt32();
		statistics.damageInflicted = reader.ReadSingle();
		statistics.weaponUses = reader.ReadInt32();
		statistics.mutations = reader.ReadInt32();
		cheating = new Cheating();
		cheating.cheated = reader.ReadBoolean();

		int areaCount = reader.ReadInt32();
		areaResources = new ResourceType[areaCount];
		areaGenericTypes = new GenericType[areaCount][];
		for (int a = 0; a < areaCount; a++)
		{
			areaResources[a] = (ResourceType)reader.ReadInt32();
			areaGenericTypes[a] = new GenericType[reader.ReadInt32()];
			for (int i = 0; i < areaGenericTypes[a].Length; i++)
			{
				areaGenericTypes[a][i] = (GenericType)reader.ReadInt32();
			}
		}

		savedUserStates = new List<byte[]>();
		int userCount = reader.ReadInt32();
		for (int i = 0; i < userCount; i++)
		{
			savedUserStates.Add(reader.ReadBytes(reader.ReadInt32()));
		}

		DestroyCarriedUsers();
		DrawCharacterInfos();
		gameOver = false;
		continuedSession = true;
		Debug.Log("Loaded session in area " + progression.currentAreaIndex, this);
	}

	/// <summary>
	/// Runs after the scene's Awake calls, so the level has created its users, and before their
	/// Start.
	/// </summary>
	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (savedUserStates == null || Level.current == null)
		{
			return;
		}

		UserPlayer[] levelUsers = Level.current.users;
		for (int i = 0; i < levelUsers.Length && i < savedUserStates.Count; i++)
		{
			UserPlayer user = levelUsers[i];
			var stream = new MemoryStream(savedUserStates[i]);
			user.equipment.ReadEquipmentState(stream);
			user.mutations.ReadMutationsState(stream);
			user.destructible.health.value = new BinaryReader(stream).ReadSingle();
		}
		savedUserStates = null;
	}

	private static void WriteInts(BinaryWriter writer, List<int> values)
	{
		writer.Write(values.Count);
		foreach (int value in values)
		{
			writer.Write(value);
		}
	}

	private static List<int> ReadInts(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		var values = new List<int>();
		for (int i = 0; i < count; i++)
		{
			values.Add(reader.ReadInt32());
		}
		return values;
	}

	#endregion

	#region Lookups

	public AreaInfo GetAreaInfo(int areaId)
	{
		return settings.areaSetups[areaId].area;
	}

	public List<int> GetAreaRoute()
	{
		return progression.route;
	}

	public ResourceType GetAreaResource(int areaId)
	{
		return areaResources[areaId];
	}

	public ResourceType GetCurrentAreaResource()
	{
		return GetAreaResource(progression.currentAreaIndex);
	}

	public GenericType[] GetAreaGenericTypes(int areaId)
	{
		return areaGenericTypes[areaId];
	}

	/// <summary>
	/// Slots past the area's crates are None.
	/// </summary>
	public GenericType GetAreaGenericType(int areaId, int slot)
	{
		GenericType[] genericTypes = areaGenericTypes[areaId];
		return slot < genericTypes.Length ? genericTypes[slot] : GenericType.None;
	}

	/// <summary>
	/// The contents of the current area's generic crates, one pickup for each of its generic
	/// types, drawn at the area's difficulty.
	/// </summary>
	public List<Pickup> SelectCurrentAreaGenericPickups()
	{
		var pickups = new List<Pickup>();
		DifficultySetup difficultySetup = GetDifficultySetup();
		foreach (GenericType genericType in GetAreaGenericTypes(progression.currentAreaIndex))
		{
			Pickup pickup = null;
			switch (genericType)
			{
				case GenericType.Health:
					pickup = SelectAtRandom(settings.healthPickups);
					break;
				case GenericType.Ammo:
					pickup = SelectAtRandom(settings.ammoPickups);
					break;
				case GenericType.Armor:
					pickup = difficultySetup.GetResourcePickupPrefab(ResourceType.Armors, true);
					break;
			}
			if (pickup != null)
			{
				pickups.Add(pickup);
			}
		}
		return pickups;
	}

	private static T SelectAtRandom<T>(List<T> list) where T : class
	{
		return list.Count > 0 ? list[UnityEngine.Random.Range(0, list.Count)] : null;
	}

	/// <summary>
	/// The difficulty of the current area: its depth indexes the difficulties.
	/// </summary>
	public DifficultySetup GetDifficultySetup()
	{
		return GetDifficultySetup(settings.areaSetups[progression.currentAreaIndex].depth);
	}

	/// <summary>
	/// Indices past the hardest difficulty give the hardest.
	/// </summary>
	public DifficultySetup GetDifficultySetup(int index)
	{
		DifficultySetup[] difficulties = settings.difficulties;
		return difficulties[Mathf.Clamp(index, 0, difficulties.Length - 1)];
	}

	/// <summary>
	/// Takes a profile no one in the run uses yet; once the set ones are taken, a random one is
	/// made.
	/// </summary>
	public CharacterProfile AcquireCharacterInfo()
	{
		if (availableCharacterInfos.Count == 0)
		{
			return GenerateCharacterInfo();
		}
		CharacterProfile profile = availableCharacterInfos[availableCharacterInfos.Count - 1];
		availableCharacterInfos.RemoveAt(availableCharacterInfos.Count - 1);
		return profile;
	}

	/// <summary>
	/// A name no profile has, such as a made one saved by an earlier run, gets a made profile
	/// under that name.
	/// </summary>
	public CharacterProfile FindCharacterInfo(string fullname)
	{
		CharacterProfile profile = GetCharacterInfos().Find(info => info.fullname == fullname);
		if (profile == null)
		{
			profile = GenerateCharacterInfo();
			profile.fullname = fullname;
		}
		return profile;
	}

	/// <summary>
	/// Made profiles join the others, so their names are found again.
	/// </summary>
	private static CharacterProfile GenerateCharacterInfo()
	{
		ProfileGenerator[] generators = settings.characterGenerators;
		CharacterProfile profile = generators[UnityEngine.Random.Range(0, generators.Length)].CreateProfile();
		GetCharacterInfos().Add(profile);
		return profile;
	}

	public HeldItem LookupHeldItem(string id)
	{
		return settings.LookupHeldItem(id);
	}

	public ArmorItem LookupArmorItem(string id)
	{
		return settings.LookupArmorItem(id);
	}

	public string GetItemId(HeldItem item)
	{
		return settings.GetItemId(item);
	}

	public string GetItemId(ArmorItem item)
	{
		return settings.GetItemId(item);
	}

	public int GetSessionIndex()
	{
		return sessionIndex;
	}

	public int LocalUserCount()
	{
		return localUserCount;
	}

	public bool IsLocalCoop()
	{
		return localUserCount > 1;
	}

	#endregion

	#region Counters

	public void RegisterEnemyKill(AIPlayer enemy, Player attacker)
	{
		statistics.enemyKills++;
	}

	/// <summary>
	/// Counts the damage the users' weapons deal.
	/// </summary>
	public void OnDamageInflicted(Destructible destructible, DamageInfo damage, float absorbed)
	{
		if (damage.attacker is UserPlayer)
		{
			statistics.damageInflicted += absorbed;
		}
	}

	public void OnUsedWeapon(Weapon weapon)
	{
		if (weapon.IsUserEquipped())
		{
			statistics.weaponUses++;
		}
	}

	public void OnMutated(Mutation mutation, MutationManager manager)
	{
		statistics.mutations++;
	}

	/// <summary>
	/// The users share one experience pool. Reaching level n takes xpRequirementFactor times n to
	/// the xpRequirementPower in total; with 30 and 2 that is 30, 120, 270...
	/// </summary>
	public void IncreaseExperience(UserPlayer user, int amount)
	{
		progression.experience += amount;
		while (progression.experience >= GetExperienceRequirement(progression.level + 1))
		{
			IncreaseLevel();
		}
	}

	private static int GetExperienceRequirement(int level)
	{
		return settings.xpRequirementFactor * (int)Mathf.Pow(level, settings.xpRequirementPower);
	}

	/// <summary>
	/// Each level gives every user one more mutation to choose.
	/// </summary>
	public void IncreaseLevel()
	{
		progression.level++;
		Debug.Log("Reached level " + progression.level, this);

		foreach (UserPlayer user in Level.current.users)
		{
			user.mutations.IncreaseMutationsRemaining();
			user.DisplayFloatingText("Level up!");
		}

		AudioEmitter levelUpSound = GameSession.current.levelUpSound;
		if (levelUpSound != null)
		{
			levelUpSound.Emit();
		}
	}

	#endregion
}
