/*
 * Builds a travel map of area buttons on a grid. CreateConnections gives each enterable button an
 * enter node at i-1 and each exitable button an exit node at i+1, reusing any node already in that
 * cell. It then builds one path per destination from the exit line, a connecting line and the
 * enter line. ShowUI computes which paths are reachable from, or leave, the current progression
 * area, and UpdateConnections uses these for tinting. Only one travel runs at a time, with input
 * disabled until CompletedTravelAnimation reports the destination.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class WorldMap : MonoBehaviour
{
	public UILine linePrefab;
	public Transform lineAnchor;
	public TravelNode nodePrefab;
	public Transform nodeAnchor;
	public TravelPath pathPrefab;
	public Transform pathAnchor;
	public AreaButton[] buttons;
	public List<TravelNode> nodes;
	public UserIcon userIcon;
	public List<TravelPath> connections;
	public Color pathTintDead = Color.gray;
	public Color pathTintAlive = Color.white;
	public Color pathTintActive = Color.green;

	public delegate void TraveledToArea(int areaId);
	private TraveledToArea onTravelCompleted;

	public delegate void AreaButtonClicked(AreaButton button);
	private AreaButtonClicked onClickedArea;

	public CanvasGroup tooltipGroup;
	public Transform tooltips;
	private HashSet<AreaButton> aliveAreas;
	private List<TravelPath> alivePaths;
	private List<TravelPath> activePaths;
	private EventSystem eventSystem;
	/// <summary>
	/// A value of -1 means no travel is pending; any other value is the destination area id waiting
	/// for the animation to end.
	/// </summary>
	private int scheduledLevelId = -1;

	/// <summary>
	/// Returns the first non-null node at cell (i, j) and appends the name to it, so a shared node
	/// lists every user. Otherwise it spawns a node under nodeAnchor and adds it to nodes.
	/// </summary>
	private TravelNode NodeAt(int i, int j, string name)
	{
		foreach(var node in nodes)
		{
			if(node == null) continue;
			if(node.gridPoint.i != i) continue;
			if(node.gridPoint.j != j) continue;

			node.name = node.name + " | " + name;
			return node;
		}

		var createdNode = Spawner.Spawn(nodePrefab);
		createdNode.transform.SetParent(nodeAnchor, false);
		createdNode.name = name;
		createdNode.gridPoint.i = i;
		createdNode.gridPoint.j = j;
		nodes.Add(createdNode);

		return createdNode;
	}

	public void CreateConnections()
	{
		foreach(var button in buttons)
		{
			var point = button.gridPoint;
			int i = point.i;
			int j = point.j;

			if(button.canBeEntered)
			{
				// Because enter nodes sit at i-1 and exit nodes at i+1, a button at i=2 and one at
				// i=4 in the same row share the node at i=3.
				button.enterNode = NodeAt(i-1, j, "EnterNode " + button.name);
				
				button.enterLine = Spawner.Spawn(linePrefab);
				button.enterLine.transform.SetParent(lineAnchor, false);
				button.enterLine.name = "EnterLine " + button.name;
				button.enterLine.from = button.enterNode.transform;
				button.enterLine.to = button.transform;
			}

			if(button.canBeExited)
			{
				button.exitNode = NodeAt(i+1, j, "ExitNode " + button.name);
				
				button.exitLine = Spawner.Spawn(linePrefab);
				button.exitLine.transform.SetParent(lineAnchor, false);
				button.exitLine.name = "ExitLine " + button.name;
				button.exitLine.from = button.transform;
				button.exitLine.to = button.exitNode.transform;
			}
		}

		foreach(var button in buttons)
		{
			// This pass reads exit and enter nodes set by the first loop, so each source must be
			// exitable and each destination enterable.
			if(button.destinations == null) continue;

			foreach(var destination in button.destinations)
			{
				var lineConnection = Spawner.Spawn(linePrefab);
				lineConnection.transform.SetParent(lineAnchor, false);
				lineConnection.name = "ConnectionLine " + button + " to " + destination;
				lineConnection.from = button.exitNode.transform;
				lineConnection.to = destination.enterNode.transform;
				var exitPoint = button.exitNode.gridPoint;
				var enterPoint = destination.enterNode.gridPoint;
				// When the exit and enter node are the same cell the connecting line has zero
				// length, so it is destroyed, and it and the duplicate node are left out of the path.
				bool skipLine = exitPoint.i == enterPoint.i && exitPoint.j == enterPoint.j;

				var lines = new List<UILine>();
				lines.Add(button.exitLine);
				if(!skipLine) lines.Add(lineConnection);
				else DestroyImmediate(lineConnection.gameObject);
				lines.Add(destination.enterLine);

				var nodes = new List<TravelNode>();
				nodes.Add(button.exitNode);
				if(!skipLine) nodes.Add(destination.enterNode);

				var path = Instantiate(pathPrefab);
				path.transform.SetParent(pathAnchor, false);
				path.name = "Path " + button + " to " + destination;
				path.from = button;
				path.to = destination;
				path.lines = lines.ToArray();
				path.nodes = nodes.ToArray();
				connections.Add(path);
			}
		}
	}

	/// <summary>
	/// Enter and exit nodes and lines can belong to several paths and so be reached more than once.
	/// Unity reports destroyed objects as null, so the checks skip any already removed.
	/// </summary>
	public void DestroyConnections()
	{
		foreach(var connection in connections)
		{
			if(connection == null) continue;

			foreach(var node in connection.nodes)
			{
				if(node == null) continue;
				DestroyImmediate(node.gameObject);
			}

			foreach(var line in connection.lines)
			{
				if(line == null) continue;
				DestroyImmediate(line.gameObject);
			}

			DestroyImmediate(connection.gameObject);
		}

		connections = new List<TravelPath>();
	}

	protected void Initialize()
	{
		// Each button is initialized with its array index; GetCurrentButton indexes the same array
		// by the progression area index.
		for(int i = 0; i < buttons.Length; i++)
		{
			var button = buttons[i];
			button.Initialize(i, tooltips);
		}

		var currentArea = GetCurrentButton();
		aliveAreas = FindAliveAreas(currentArea);
		alivePaths = FindAlivePaths(currentArea);
		activePaths = FindActivePaths(currentArea);
	}

	public void ShowUI(AreaButtonClicked onClickedArea, Transform anchor)
	{
		this.onClickedArea = onClickedArea;
		// Passing true for worldPositionStays keeps the map at its current world position when it
		// is moved under the anchor.
		transform.SetParent(anchor, true);
		gameObject.SetActive(true);
		Initialize();
		tooltipGroup.blocksRaycasts = false;
	}

	public void HideUI()
	{
		onClickedArea = null;
		gameObject.SetActive(false);
	}

	public AreaButton GetCurrentButton()
	{
		var progressionArea = PlaySession.current.progression.currentAreaIndex;
		return buttons[progressionArea];
	}

	public void AreaClicked(AreaButton button)
	{
		// This throws once the map is hidden, because HideUI clears the callback.
		onClickedArea(button);
	}

	/// <summary>
	/// Tints in layers, each overriding the one before. Every path starts dead. Paths with both
	/// ends in the route become alive, then every path reachable from the current area, and finally
	/// paths leaving the current area become active.
	/// </summary>
	public void UpdateConnections(List<int> route, AreaButton currentArea)
	{
		foreach(var connection in connections) connection.SetColor(pathTintDead);

		foreach(var connection in connections)
		{
			if(!ConnectionInPath(route, connection)) continue;
			connection.SetColor(pathTintAlive);
		}

		foreach(var connection in alivePaths) connection.SetColor(pathTintAlive);
		foreach(var connection in activePaths) connection.SetColor(pathTintActive);
	}

	/// <summary>
	/// Same as above, but without the reachable and active layers.
	/// </summary>
	public void UpdateConnections(List<int> route)
	{
		foreach(var connection in connections) connection.SetColor(pathTintDead);

		foreach(var connection in connections)
		{
			if(!ConnectionInPath(route, connection)) continue;
			connection.SetColor(pathTintAlive);
		}
	}

	private bool ConnectionInPath(List<int> path, TravelPath connection)
	{
		// Only membership is checked, not order or adjacency, so a route [1, 5] also lights a path
		// from 5 to 1.
		if(!path.Contains(connection.from.GetAreaId())) return false;
		if(!path.Contains(connection.to.GetAreaId())) return false;

		return true;
	}

	private HashSet<AreaButton> FindAliveAreas(AreaButton currentArea)
	{
		var aliveAreas = new HashSet<AreaButton>();
		var alivePaths = FindAlivePaths(currentArea);

		foreach(var path in alivePaths)
		{
			aliveAreas.Add(path.from);
			aliveAreas.Add(path.to);
		}

		return aliveAreas;
	}

	/// <summary>
	/// Runs a breadth-first search over directed paths. Each path is added at most once, which ends
	/// cycles, although an area with several incoming paths is dequeued several times.
	/// </summary>
	private List<TravelPath> FindAlivePaths(AreaButton currentArea)
	{
		var alivePaths = new List<TravelPath>();
		var queue = new Queue<AreaButton>();
		queue.Enqueue(currentArea);

		while(queue.Count > 0)
		{
			var area = queue.Dequeue();

			foreach(var connection in connections)
			{
				if(connection.from != area) continue;
				if(alivePaths.Contains(connection)) continue;

				alivePaths.Add(connection);
				queue.Enqueue(connection.to);
			}
		}

		return alivePaths;
	}

	private List<TravelPath> FindActivePaths(AreaButton currentArea)
	{
		var activePaths = new List<TravelPath>();

		foreach(var connection in connections)
		{
			if(connection.from == currentArea)
				activePaths.Add(connection);
		}

		return activePaths;
	}

	public bool IsAreaAlive(AreaButton area)
	{
		return aliveAreas.Contains(area);
	}

	public bool HasPath(AreaButton from, AreaButton to)
	{
		return FindPathFromTo(from, to) != null;
	}

	private TravelPath FindPathConnecting(AreaButton from, AreaButton to)
	{
		foreach(var connection in connections)
		{
			if(connection.from == from && connection.to == to)
				return connection;

			if(connection.from == to && connection.to == from)
				return connection;
		}
		
		return null;
	}

	/// <summary>
	/// Unlike FindPathConnecting, direction matters here; it returns the first match or null.
	/// </summary>
	private TravelPath FindPathFromTo(AreaButton from, AreaButton to)
	{
		foreach(var connection in connections)
		{
			if(connection.from != from) continue;
			if(connection.to != to) continue;
			
			return connection;
		}
		
		return null;
	}

	protected void OnDrawGizmosSelected()
	{
		if(connections != null)
		{
			foreach(var connection in connections)
			{
				Gizmos.color = Color.green;
				if(connection.from == null) continue;
				if(connection.to == null) continue;

				var from = connection.from.transform.position;
				var to = connection.to.transform.position;
				Gizmos.DrawLine(from, to);
			}
		}
	}

	public void MoveUserIcon(Vector3 position)
	{
		userIcon.MoveTo(position);
	}

	public void TravelToArea(AreaButton from, AreaButton to, TraveledToArea callback)
	{
		// A second request while a travel is pending is ignored.
		if(scheduledLevelId != -1) return;

		scheduledLevelId = to.GetAreaId();
		onTravelCompleted = callback;

		var path = FindPathFromTo(from, to);
		userIcon.StartTravelAnimation(from, to, path);
		to.OnTravellingTo();

		Debug.Log("Travelling from " + from + " to " + to, this);

		eventSystem = EventSystem.current;
		// Input stays off until CompletedTravelAnimation re-enables the same EventSystem captured
		// here.
		eventSystem.enabled = false;
		Debug.Log("Disabled EventSystem: " + eventSystem.name);
	}

	public void CompletedTravelAnimation()
	{
		Debug.Log("Completed travel animation", this);
		eventSystem.enabled = true;
		Debug.Log("Enabled EventSystem: " + eventSystem.name);

		// The id is reset only after the callback, so a TravelToArea call made inside the callback
		// is still ignored.
		onTravelCompleted(scheduledLevelId);
		scheduledLevelId = -1;
	}
}
