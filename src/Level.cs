/*
 * Level is the scene-wide hub for one playable level, reachable through the static Level.current.
 * Awake loads the IngameUI scene additively if it is missing, then builds the level in a fixed
 * order: session setup, terrain clearing, area generation, replaying persisted pods, terrain
 * regeneration, prop spawning and replaying persisted corpses. Start then caches decals, scans
 * pathing and evens out ammo drops. Other components register into shared lists of reachable
 * volumes, AI covers, obscured areas and enemies, which the query methods scan linearly.
 * OnUserDied and OnWonGame drive the end-of-run flow through PlaySession, Persistency and
 * IngameUI.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class Level : MonoBehaviour
{
	/// <summary>
	/// Signature of noiseEmitted subscribers; NoiseEmitted passes its noise argument as
	/// rangeModifier.
	/// </summary>
	public delegate void IncidentListener(Vector3 position, float rangeModifier);

	/// <summary>
	/// Assigned in Awake, so other objects can only rely on it once this Awake has run.
	/// </summary>
	static public Level current = null;

	public FloatingMessagesUI	floatingText;
	public MapController		mapController;
	public AreaGenerator		areaGenerator;
	public Area					city;
    public World                world;
    public AstarPath			pathing;
	public CameraController		cameraControl;
	public Transform			temporaryRoot;
	public Transform			outsideRoot; // The root transform of objects outside.
	public Transform			start;
	public Transform			playerRoot;
	/// <summary>
	/// Scene-placed user slots at load; SetupGame replaces the array with either the kept subset
	/// from InitializeUsers or the session's saved users from RestoreUsers.
	/// </summary>
	public UserPlayer[]			users;
	public DecalManager			decalManager;
	public int					tubeParticleTypeIndex = 0; // Which particle is played when a pod spawns.
    public bool					offsetMapController = false;

    public TerrainGenerator		interiorTerrain;
    public TerrainGenerator		exteriorTerrain;
    public List<GameObject>		insideObjects;
    public List<GameObject>		outsideObjects;

	public IngameAudioLoops		audioLoops;
	public TensionMeter			tension;
	public bool					tutorial = false;
    
	public event IncidentListener noiseEmitted;

	private List<ObscuredArea>		obscurances = new List<ObscuredArea>();
	private List<AICover>			aiCovers = new List<AICover>();
	private List<ReachableVolume>	reachableVolumes = new List<ReachableVolume>();
    /// <summary>
    /// Passed to SetActive on every user kept by InitializeUsers.
    /// </summary>
    public bool						activateUsers = true;

	private List<AIPlayer> specialEnemies = new List<AIPlayer>();
	private List<AIPlayer> allEnemies = new List<AIPlayer>();
	/// <summary>
	/// Filled once in SetupGame from the session; ExtractGenericPickup dequeues, so Queue throws
	/// InvalidOperationException once it runs out.
	/// </summary>
	private Queue<Pickup> genericPickups;

	/// <summary>
	/// Applied as Euler angles to the map camera, the camera control and the floating text; with
	/// randomWorldRotation the whole vector is negated half the time, e.g. (0,45,0) becomes
	/// (0,-45,0).
	/// </summary>
	public Vector3 worldRotation = new Vector3(0, 45, 0);
	public bool randomWorldRotation = false;

	public BuildingController buildingControl;
	public int maxOpenEntrances;

	// Objective stuff
	public float objectivesDelay = 1.50f;

	public bool respawnPods;
	private Transform viewSource;

	public GameObject[] firstSessionObjects;
	public GameObject[] subsequentSessionObjects;

	/// <summary>
	/// Indexed by corpse age in sessions; ages past the last index reuse the last prefab.
	/// </summary>
	public CorpseBody[] corpsePrefabs;
	public SpawnerDistributor corpseDistributor;
	public SpawnerDistributor itemDistributor;

	public DestructiblePod[] podPrefabs;
	/// <summary>
	/// Upper bound, in world units, for picking the nearest enemy as killer when the real killer is
	/// missing.
	/// </summary>
	public float maxSurrogateKillerDistance = 10f;

	public TerrainGenerator GetTerrain(bool inside)
	{
		return inside ? interiorTerrain : exteriorTerrain;
	}

	public bool IsPlaying()
	{
		// True while no dialog is open.
		DialogController dialogController = IngameUI.current.dialogs.controller;
		return !dialogController.IsInDialog();
	}

	/// <summary>
	/// Skips ignoredUser and null slots; OnUserDied passes the victim so this asks whether anyone
	/// else is still alive.
	/// </summary>
	public bool HasActiveUser(UserPlayer ignoredUser = null)
	{
		foreach (var user in users) {
			if (user == ignoredUser) {
				continue;
			}
			if (user != null && user.isActiveAndEnabled) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Keeps users within maxDistance inclusive and sorts them nearest first.
	/// </summary>
	public List<KeyValuePair<UserPlayer, float>> GetUsersByDistance(Vector3 origin, float maxDistance)
	{
		var result = new List<KeyValuePair<UserPlayer, float>>();
		foreach (var user in users) {
			Vector3 userPosition = user.transform.position;
			var distance = Vector3.Distance(origin, userPosition);
			if (distance <= maxDistance) {
				result.Add(new KeyValuePair<UserPlayer, float>(user, distance));
			}
		}
		result.Sort((c1, c2) => c1.Value.CompareTo(c2.Value));
		return result;
	}

	/// <summary>
	/// With an empty users array this returns a null user and positive infinity; strict comparison
	/// keeps the first of equally close users.
	/// </summary>
	public KeyValuePair<UserPlayer, float> MapDistanceToClosestUser(Vector3 origin)
	{
		float minDistance = float.PositiveInfinity;
		UserPlayer closestUser = null;
		foreach (var user in users) {
			Vector3 userPosition = user.transform.position;
			var distance = Vector3.Distance(origin, userPosition);
			if (distance < minDistance) {
				minDistance = distance;
				closestUser = user;
			}
		}
		return new KeyValuePair<UserPlayer, float>(closestUser, minDistance);
	}

	public void AddReachableVolume(ReachableVolume volume)
	{
		this.reachableVolumes.Add(volume);
	}

	public void RemoveReachableVolume(ReachableVolume volume)
	{
		this.reachableVolumes.Remove(volume);
	}

	/// <summary>
	/// Only volumes whose inside flag matches are tested, so interior and exterior volumes never
	/// answer for each other.
	/// </summary>
	public bool IsInReachableVolume(Vector3 point, bool inside)
	{
		foreach (var volume in this.reachableVolumes) {
			if (volume.inside != inside) {
				continue;
			}

			if (volume.ContainsPoint(point)) {
				return true;
			}
		}
		return false;
	}

	public bool IsInReachableVolume(Vector3 point)
	{
		foreach (var volume in this.reachableVolumes) {
			if (volume.ContainsPoint(point)) {
				return true;
			}
		}
		return false;
	}

	public void AddAICover(AICover aiCover)
	{
		this.aiCovers.Add(aiCover);
	}

	public void RemoveAICover(AICover aiCover)
	{
		this.aiCovers.Remove(aiCover);
	}

	/// <summary>
	/// The registered covers are handed to AICover.GetCover, which does the selection.
	/// </summary>
	public AICover GetCover(Vector3 origin, float maxDistance, LayerMask occlusionlayers)
	{
		return AICover.GetCover(this.aiCovers, origin, maxDistance, occlusionlayers);
	}

	public void AddObscurance(ObscuredArea area)
	{
		this.obscurances.Add(area);
	}

	public void RemoveObscurance(ObscuredArea area)
	{
		this.obscurances.Remove(area);
	}

	public bool IsPointObscured(Vector3 position)
	{
		foreach (var area in this.obscurances) {
			if (area.IsObscuringPoint(position)) {
				return true;
			}
		}
		return false;
	}

	public void AddEnemy(AIPlayer player)
	{
		this.allEnemies.Add(player);
	}

	public void RemoveEnemy(AIPlayer player)
	{
		this.allEnemies.Remove(player);
	}

	public List<AIPlayer> GetEnemies()
	{
		return this.allEnemies;
	}

	public void AddSpecialEnemy(AIPlayer enemy)
	{
		this.specialEnemies.Add(enemy);

		// The new enemy takes the first nemesis UI slot that no present special enemy holds;
		// infoUis must have at least as many entries as special enemies present at once.
		var nemesesUi = IngameUI.current.nemesesUI;
		System.Array.Find(nemesesUi.infoUis, info => !this.specialEnemies.Contains(info.GetNemesis())).SetPlayer(enemy);
	}

	public void RemoveSpecialEnemy(AIPlayer enemy)
	{
		// Remove returns false when the enemy was never registered or was already removed.
		if (!this.specialEnemies.Remove(enemy)) {
			Debug.LogWarning("Failed to remove special enemy: " + enemy);
		}
	}

	protected void Awake()
	{
		Debug.Log("Level Awake");
		Level.current = this;

		if (IngameUI.current == null) {
			// Load the ingame UI additively when it is not present yet.
			Debug.Log("Loading Ingame UI", this);
			SceneManager.LoadScene("IngameUI", LoadSceneMode.Additive);
		}
		else {
			Debug.Log("Ingame UI already loaded", this);
		}

		// Runs first because it picks the session objects, users and world rotation that the rest
		// of the build relies on.
		SetupGame();
		TerrainBlender.ResetGlobals();

		// Only unseeded terrain is reset here, mirroring the regenerate-or-update choice made
		// after generation.
		TryClearTerrain(this.interiorTerrain);
		TryClearTerrain(this.exteriorTerrain);

		if (this.areaGenerator != null) {
			this.areaGenerator.Generate();
		}

		// The start and end pieces are spawned after area generation and before the terrain is
		// rebuilt.
		this.city.SpawnStartPiece();
		this.city.SpawnEndPiece();
		
		if (this.respawnPods) {
            this.RespawnPods();
        }

		// Time of day is carried over from the saved progression.
		current.world.timeCycle.time = PlaySession.current.progression.timeOfDay;
		this.buildingControl.SetupEntrances(this.maxOpenEntrances);

		// Elevated areas add themselves to the terrain before the terrain is rebuilt, so they take
		// effect in the generated result.
		var elevatedAreas = FindObjectsOfType<ElevatedArea>();
		foreach (var area in elevatedAreas) {
			area.AddToLevelTerrain();
		}

		TryRegenerateTerrain(this.interiorTerrain);
		TryRegenerateTerrain(this.exteriorTerrain);

		if (this.areaGenerator != null) {
        	this.areaGenerator.SpawnProps();
		}

		this.city.SpawnProps();

		this.RespawnCorpses();
	}

	private void TryClearTerrain(TerrainGenerator terrain)
	{
		// This will force a clean starting configuration for Terrain Blend.
		// Only do so if the terrain is actually going to regenerate.
		
		if (terrain == null) {
			return;
		}

		// Same condition as TryRegenerateTerrain, so a terrain is initialized exactly when it will
		// be regenerated.
		if (this.ShouldRegenerateTerrain(terrain)) {
			terrain.Initialize();
		}
	}

	private void TryRegenerateTerrain(TerrainGenerator terrain)
	{
		if (terrain == null) {
			return;
		}

		if (this.ShouldRegenerateTerrain(terrain)) {
			terrain.GenerateTerrain();
		}
		else {
			// Seeded terrain keeps its data and is only updated.
			terrain.UpdateTerrain();
		}
	}

	protected void Start()
	{
		CacheDecalAffected();
		ScanPathing();
		buildingControl.UpdateInsideState();

		// Done in Start, after Awake, so it covers every enemy registered by that point.
		this.AssignFairDropChances();

		IngameUI.current.InitializeUI();
	}

	/// <summary>
	/// Turns each per-enemy probability into an exact share: enemies with the same ammoDropChance
	/// are grouped, and roughly chance times group size of them get a guaranteed drop while the
	/// rest get none. Nemeses and bosses keep their chance.
	/// </summary>
	private void AssignFairDropChances()
	{
		Debug.Log("Assigning fair ammo drops to " + allEnemies.Count + " enemies.", this);

		// Grouping uses exact float equality, so chances that differ by rounding end up in
		// separate groups.
		var enemiesByChance = new Dictionary<float, List<AIPlayer>>();

		foreach (var enemy in allEnemies) {
			if (enemy.IsNemesis() || enemy.boss) {
				// Nemesis and Boss enemies shouldn't be affected by this.
				continue;
			}

			float dropChance = enemy.drops.ammoDropChance;

			List<AIPlayer> enemyGroup;
			if (!enemiesByChance.TryGetValue(dropChance, out enemyGroup)) {
				enemyGroup = new List<AIPlayer>();
				enemiesByChance.Add(dropChance, enemyGroup);
			}

			enemyGroup.Add(enemy);
		}

		foreach (var pair in enemiesByChance) {
			float percent = pair.Key;
			List<AIPlayer> enemyGroup = pair.Value;

			PlaySession.ShuffleList(enemyGroup);

			int enemyTotal = enemyGroup.Count;
			// Example: 7 enemies at 0.3 gives 2.1, so 2 drops plus a 10% chance of a third, since
			// 2.1 % 1 is 0.1.
			int enemiesWithDrop = Mathf.FloorToInt(enemyTotal * percent);

			float rest = UnityEngine.Random.Range(0f, 1f);
			if (rest < (enemyTotal * percent) % 1f) {
				enemiesWithDrop++;
			}

			// The list was shuffled, so the first enemiesWithDrop entries are a random pick; their
			// chance becomes 1 and all others 0.
			for (int i = 0; i < enemyGroup.Count; i++) {
				bool hasDrops = i < enemiesWithDrop;
				enemyGroup[i].drops.ammoDropChance = hasDrops ? 1 : 0;
			}
		}
	}

	private void RespawnPods()
	{
		Persistency persistency = GameSession.current.persistency;
		persistency.ApplyPodEvents();
    }

	private void RespawnCorpses()
	{
		Persistency persistency = GameSession.current.persistency;
		persistency.ApplyCorpseEvents();
	}

	public void SpawnCorpse(CorpseEvent corpse)
	{
		var playSession = PlaySession.current;
		var corpsePosition = corpse.ComputePosition(this);

		int gameSessionIndex = playSession.GetSessionIndex();
		int corpseSessionIndex = corpse.sessionIndex;
		
		// A corpse from the previous session has age 0; e.g. game session 5 and corpse session 3
		// gives age 1.
		int age = (gameSessionIndex - corpseSessionIndex) - 1;
		if (age < 0) {
			Debug.LogError("Corpse age was negative. \nGameSession: " + gameSessionIndex + " CorpseSession: " + corpseSessionIndex, this);
			age = 0;
		}
		
		// Clamps to the last prefab, so any age beyond the array reuses the oldest look.
		int poseIndex = Mathf.Min(corpsePrefabs.Length - 1, age);
		var prefab = corpsePrefabs[poseIndex];
		
		// The distributor is moved to the corpse position before spawning, so the spawn happens
		// there.
		corpseDistributor.transform.position = corpsePosition;
		var newCorpse = corpseDistributor.Spawn<CorpseBody>(prefab);
		newCorpse.Initialize(newCorpse.transform, corpse);
		newCorpse.nameText.text = corpse.characterName;
		newCorpse.transform.parent = this.outsideRoot;
	}

	public void SpawnPod(PodEvent podEvent)
	{
		var playSession = PlaySession.current;
		
		int gameSessionIndex = playSession.GetSessionIndex();
		int podSessionIndex = podEvent.sessionIndex;

		// Same age rule as SpawnCorpse, here choosing from podPrefabs.
		int age = (gameSessionIndex - podSessionIndex) - 1;
		if (age < 0) {
			Debug.LogError("Pod age was negative. \nGameSession: " + gameSessionIndex + " PodSession: " + podSessionIndex, this);
			age = 0;
		}

		int prefabIndex = Mathf.Min(podPrefabs.Length - 1, age);
		var prefab = podPrefabs[prefabIndex];

		var pod = Spawner.Spawn<DestructiblePod>(prefab, podEvent.position, podEvent.rotation, this.outsideRoot);
		pod.Initialize(podEvent);
	}

	void CacheDecalAffected()
	{
		this.decalManager.CacheDecalAffected();
	}

	public Pickup ExtractGenericPickup()
	{
		return this.genericPickups.Dequeue();
	}

	void SetupGame()
	{
		var playSession = PlaySession.current;
		// Session index 0 counts as the first session, which toggles the two object groups in
		// opposite ways.
		bool firstSession = playSession.GetSessionIndex() == 0;
		Debug.Log("Is first session: " + firstSession, this);
		foreach (var sessionObject in this.firstSessionObjects) {
			sessionObject.SetActive(firstSession);
		}
		foreach (var sessionObject in this.subsequentSessionObjects) {
			sessionObject.SetActive(!firstSession);
		}

		this.genericPickups = new Queue<Pickup>(playSession.SelectCurrentAreaGenericPickups());

		if (this.randomWorldRotation) {
			// Integer Range(0,2) returns 0 or 1, giving a 50% chance of the negated rotation.
			if(UnityEngine.Random.Range(0,2)==0) this.worldRotation *= -1;
		}

		this.mapController.cameraRotation.localRotation = Quaternion.Euler(this.worldRotation);
		this.cameraControl.rotationTransform.localRotation = Quaternion.Euler(this.worldRotation);
		this.floatingText.transform.localRotation = Quaternion.Euler(this.worldRotation);

		if (PlaySession.current.progression.intializeUsers) {
			this.InitializeUsers();
			// The flag is cleared, so later level loads in the same progression take the
			// RestoreUsers path.
			PlaySession.current.progression.intializeUsers = false;
		}
		else {
			this.RestoreUsers();
		}

		this.insideObjects.AddRange(this.world.insideObjects);
		this.outsideObjects.AddRange(this.world.outsideObjects);

		Cursor.visible = false;
	}

	/// <summary>
	/// Keeps localUserCount consecutive slots and destroys the others. In coop, slot 0 is skipped:
	/// with 2 local users and 4 slots, slots 1 and 2 become users 0 and 1, and slots 0 and 3 are
	/// destroyed.
	/// </summary>
	private void InitializeUsers()
	{
		bool isCoop = PlaySession.current.IsLocalCoop();
		int localUserCount = PlaySession.current.LocalUserCount();

		UserPlayer[] usersToKeep = new UserPlayer[localUserCount];

		for (int i = 0; i < this.users.Length; i++) {
			int firstKeptSlot = isCoop ? 1 : 0;

			if (i < localUserCount + firstKeptSlot && i >= firstKeptSlot) {
				usersToKeep[i - firstKeptSlot] = this.users[i];
				this.users[i].InitializeNewUser(i - firstKeptSlot);
				this.users[i].SetActive(this.activateUsers);
			}
			else {
				UnityEngine.Object.Destroy(this.users[i].gameObject);
			}
		}
		
		this.users = usersToKeep;
	}

	/// <summary>
	/// The saved session users take the place and transforms of the scene's placeholder users. The
	/// users array needs at least as many entries as session.users.
	/// </summary>
	private void RestoreUsers()
	{
		var session = PlaySession.current;
		for (var i = 0; i < session.users.Length; i++) {
			var currentUser = users[i];
			var savedUser = session.users[i];

			// Prepare current's equipment for destruction
			savedUser.Restore(currentUser.transform);
			savedUser.gameObject.SetActive(true);
		}

		// Destroy the old users and references
		foreach (var user in users) {
			Destroy(user.gameObject);
		}
		users = session.users;
	}

	public float GetTotalHealthMax()
	{
		float health = 0;
		foreach (var user in users) {
			health += user.destructible.health.max;
		}
		return health;
	}

	public float GetTotalHealthValue()
	{
		float health = 0;
		foreach (var user in users) {
			health += user.destructible.health.value;
		}
		return health;
	}

	void ScanPathing()
	{
		// The pathing graph is scanned in Start, after Awake has spawned all level geometry.
		Timing.TimeAction("Scanning", this.pathing, this.pathing.Scan);
	}

	private bool ShouldRegenerateTerrain(TerrainGenerator terrain)
	{
		// A seeded terrain is updated instead of regenerated.
		return !terrain.seeded;
	}

	protected void Update()
	{
		IngameUI.current.Update();
	}

	protected void LateUpdate()
	{
		UpdateConductor();
	}

	/// <summary>
	/// Runs in LateUpdate, feeding the audio loops time of day, tension and whether a building is
	/// occupied, once per frame.
	/// </summary>
	private void UpdateConductor()
	{
		this.audioLoops.SetTimeOfDay(this.world.timeCycle.GetCycleAlpha());
		this.audioLoops.SetTension(this.tension.value);
		this.audioLoops.SetInterior(this.buildingControl.IsOccupyingBuilding());
	}

	public void NoiseEmitted(Vector3 position, float noise)
	{
		// Without subscribers the event is null, hence the check.
		if (this.noiseEmitted != null) {
			this.noiseEmitted(position, noise);
		}
	}

	public void AddLightAnimation(Animation animation)
	{
		if (animation == null) {
			Debug.LogError("Animation was null");
			return;
		}
		this.world.timeCycle.AddAnimationCycle(animation);
	}

	public void RemoveLightAnimation(Animation animation)
	{
		if (animation == null) {
			Debug.LogError("Animation was null");
			return;
		}
		this.world.timeCycle.RemoveAnimationCycle(animation);
	}

	public Transform GetViewSource()
	{
		return this.viewSource;
	}

	public void SetViewSource(Transform source)
	{
		this.viewSource = source;
	}

	/// <summary>
	/// Picks the nearest registered enemy to the user, comparing squared distances. It returns null
	/// when the nearest is farther than maxSurrogateKillerDistance, including when no enemies
	/// exist, because the distance then stays infinite.
	/// </summary>
	private Player FindSurrogateKiller(UserPlayer user)
	{
		Vector3 userPosition = user.transform.position;

		float maxDistance = this.maxSurrogateKillerDistance;
		// Squared once, so the loop avoids square roots; 10 units becomes 100.
		float maxSqrDistance = maxDistance * maxDistance;

		Player nearPlayer = null;
		float nearSqrDistance = float.PositiveInfinity; 
		foreach (var enemy in this.allEnemies) {
			Vector3 enemyPosition = enemy.transform.position;
			float sqrDistance = (userPosition - enemyPosition).sqrMagnitude;
			if (sqrDistance < nearSqrDistance) {
				nearPlayer = enemy;
				nearSqrDistance = sqrDistance;
			}
		}

		if (nearSqrDistance > maxSqrDistance) {
			float distance = Mathf.Sqrt(nearSqrDistance);
			Debug.LogWarning("No surrogate found. Distance to closests candidate: " + distance, nearPlayer);
			return null;
		}

		float debugDist = Mathf.Sqrt(nearSqrDistance);
		Debug.Log("Found surrogate killer at distance: " + debugDist, nearPlayer);
		return nearPlayer;
	}

	public void OnUserDied(UserPlayer victim, Player killer)
	{
		// Game over only happens once no other user is active.
		if (this.HasActiveUser(victim)) {
            return;
		}

		foreach (var user in users) {
			user.GetUserBody().OnGameOver();	
		}

		PlaySession.current.OnGameOver(killer, users);

        Debug.Log("User died", killer);

		// A missing killer or self-kill is replaced by the nearest enemy, if any is close enough.
		if (killer == null || killer == victim) {
			killer = this.FindSurrogateKiller(victim);
		}

		// The Boss can kill you too, but sometimes he roars to the camera
		// and the UserPlayer is not actually the killing blow. In that case
		// we can change the Killer to the Boss itself, if its roar event 
		// was triggered.
		
		var boss = cameraControl.bossIntro;
		bool playerFoundByCam = boss.HasBossRoared();
		// The boss is only credited when no other killer was found.
		if (killer == null && playerFoundByCam) {
            killer = boss.GetBossPlayer();
        }

        this.tension.value = 0f;
		victim.terrainAim.gameObject.SetActive(false);
		this.floatingText.cursorText.gameObject.SetActive(false);

		foreach (var enemy in allEnemies) {
			enemy.behaviour.OnGameOver(victim, killer);
		}

		Persistency persistency = GameSession.current.persistency;
		// The killer's evolution is logged before the death, and its result feeds both the killer
		// info UI and the map nemesis icon.
		EvolvedEvent evolvedEvent = persistency.LogMutantEvolving(killer);
		persistency.LogUserDeath(victim);

		IngameUI.current.ConcealGameInfoUIs();

		IngameUI.current.InitializeKillerInfo(killer, evolvedEvent, true);
		IngameUI.current.InitializeUserInfo(users, false);
		IngameUI.current.userStats.SetupUserStats(false);
		IngameUI.current.deathBackground.SetActive(true);

		// LogMutantEvolving can return null, in which case no map icon is set up.
		if (evolvedEvent != null) {
			WorldMap map = IngameUI.current.summaryScreen.map;
			NemesisIcon mapNemesisIcon = map.userIcon.nemesisIcon;
			mapNemesisIcon.SetupIcons(evolvedEvent);
		}

		// Only AI killers get their body prepared to evolve.
		AIPlayer aiKiller = killer as AIPlayer;
		if (aiKiller != null) {
			var bodyEnemy = aiKiller.GetCharacterBody();
			bodyEnemy.PrepareToEvolve(evolvedEvent);
		}
		// The kill cam starts last, after all state and UI are set up.
		cameraControl.StartKillCam(victim, killer);
	}

	public void OnCompletedLevel()
	{
		foreach (var user in this.users) {
			PlaySession.current.OnUserCompletedLevel(user);
		}
	}

	public void OnWonGame()
	{
		// Winners don't die.
		IngameUI.current.userStats.SetupUserStats(true);
		foreach (var user in this.users) {
			PlaySession.current.OnUserCompletedLevel(user);
		}

		IngameUI.current.InitializeUserInfo(users, true);
		IngameUI.current.OnWinCamEnded();
	}

	public void DisplayFloatingText(string text, Vector3 origin)
	{
		this.floatingText.RequestDisplayMessage(text, origin);
	}

	public void DisplayEvadedText(Vector3 origin)
	{
		this.floatingText.RequestDisplayMessage("Dodged!", origin);
	}

	public void ShowObjectivesAfterDelay()
	{
        StartCoroutine(ShowObjectivesDelayed(this.objectivesDelay));
	}

	/// <summary>
	/// Waits objectivesDelay seconds, then opens the tutorial dialog in tutorial levels or the
	/// objectives dialog otherwise.
	/// </summary>
	IEnumerator ShowObjectivesDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);

		if (this.tutorial) {
			IngameUI.current.dialogs.tutorialDialog.OpenDialog();
		}
		else {
			IngameUI.current.dialogs.objectivesDialog.OpenDialog();
		}
	}
}
