using System.Collections.Generic;
using UnityEngine;
using PriveLio;

// The framework's scene switcher. A scene, popup or overlay named N is the root object N holding
// NHandler; it is loaded once (Application.LoadLevelAdditive) and later only re-activated.
// One scene is open at a time (with a history for Back), popups stack above it, overlays stay
// across scenes. Entering calls the handler's DoDataExchange, then OnEnterScene / OnEnterPopup;
// leaving calls OnLeaveScene / OnLeavePopup, then deactivates the root.
public static class Scene
{
	// When set, the Escape (Android back) key sends "OnEscape" to the top popup, or else to the scene.
	public static bool EnableAndroidEscapeEvent;

	static GameObject manager;
	static readonly Dictionary<string, GameObject> roots = new Dictionary<string, GameObject>();
	static readonly List<string> history = new List<string>();
	static readonly List<string> popups = new List<string>();
	static readonly List<string> overlays = new List<string>();
	static readonly Dictionary<int, Loading> blocks = new Dictionary<int, Loading>();
	static string current;
	static bool enteringScene;

	public static Camera SceneCamera
	{
		get { return Camera.main; }
	}

	public static string CurrentSceneName()
	{
		Sync();
		return current ?? string.Empty;
	}

	// Open popups and overlays, oldest first (for the host).
	public static string[] OpenPopupNames()
	{
		Sync();
		return OpenOf(popups).ToArray();
	}

	public static string[] OpenOverlayNames()
	{
		Sync();
		return OpenOf(overlays).ToArray();
	}

	public static void ChangeTo(string name)
	{
		ChangeTo(name, string.Empty);
	}

	// A scene left for another is remembered for Back, except one that sends the player on while
	// it is being entered.
	public static void ChangeTo(string name, object param)
	{
		Prepare();
		if (current != null)
		{
			if (current != name && !enteringScene)
				history.Add(current);
			LeaveScene(current);
		}
		EnterScene(name, param);
	}

	// Re-enters the previous scene with "SceneBack".
	public static void Back()
	{
		Prepare();
		if (history.Count == 0)
		{
			Debug.Log("Scene.Back: no previous scene");
			return;
		}
		string previous = history[history.Count - 1];
		history.RemoveAt(history.Count - 1);
		if (current != null)
			LeaveScene(current);
		EnterScene(previous, "SceneBack");
	}

	public static void ShowPopup(string name)
	{
		ShowPopup(name, string.Empty);
	}

	public static void ShowPopup(string name, object param)
	{
		Prepare();
		GameObject root = Load(name);
		if (root == null)
			return;
		popups.Remove(name);
		popups.Add(name);
		root.SetActive(true);
		Exchange(root);
		IPopupWnd popup = Handler<IPopupWnd>(root);
		if (popup != null)
			popup.OnEnterPopup(param);
	}

	public static void ClosePopup(string name)
	{
		Prepare();
		if (!popups.Remove(name))
			return;
		GameObject root = Root(name);
		if (root == null)
			return;
		IPopupWnd popup = Handler<IPopupWnd>(root);
		if (popup != null)
			popup.OnLeavePopup();
		root.SetActive(false);
	}

	public static void ShowOverlay(string name)
	{
		ShowOverlay(name, string.Empty);
	}

	// An overlay's handler is entered as a scene (IGameScene).
	public static void ShowOverlay(string name, object param)
	{
		Prepare();
		GameObject root = Load(name);
		if (root == null)
			return;
		if (!overlays.Contains(name))
			overlays.Add(name);
		root.SetActive(true);
		Exchange(root);
		Handler<IGameScene>(root).OnEnterScene(param);
	}

	public static void SendMessage<T>(string message) where T : Component
	{
		GameObject root = FindHolder<T>();
		if (root != null)
			root.SendMessage(message);
	}

	public static void SendMessage<T>(string message, object arg) where T : Component
	{
		GameObject root = FindHolder<T>();
		if (root != null)
			root.SendMessage(message, arg);
	}

	// The scene, popup or overlay root above `go` (or its topmost ancestor).
	public static GameObject FindSceneRoot(GameObject go)
	{
		Sync();
		Transform t = go.transform;
		while (t.parent != null && !IsRoot(t.gameObject))
			t = t.parent;
		return t.gameObject;
	}

	// Shows the "Loading" block with `message` in front of `cam`.
	public static void BlockWithMsg(string message, Camera cam)
	{
		Prepare();
		int key = cam == null ? 0 : cam.GetInstanceID();
		Loading loading;
		if (!blocks.TryGetValue(key, out loading) || loading == null)
		{
			loading = Widget.Create<Loading>();
			loading.name = "Loading";
			if (cam != null)
			{
				loading.transform.parent = cam.transform;
				loading.transform.localPosition = new Vector3(0f, 0f, 1f);
			}
			blocks[key] = loading;
		}
		loading.Text = message;
		loading.Show();
	}

	public static void UnBlock(Camera cam)
	{
		Sync();
		Loading loading;
		if (blocks.TryGetValue(cam == null ? 0 : cam.GetInstanceID(), out loading) && loading != null)
			loading.Hide();
	}

	// The bounds of every renderer under `go` (a zero-size box at its position if none).
	public static Bounds GetRenderBound(GameObject go)
	{
		Renderer[] renderers = go.GetComponentsInChildren<Renderer>(true);
		if (renderers.Length == 0)
			return new Bounds(go.transform.position, Vector3.zero);
		Bounds bounds = renderers[0].bounds;
		for (int i = 1; i < renderers.Length; i++)
			bounds.Encapsulate(renderers[i].bounds);
		return bounds;
	}

	static void EnterScene(string name, object param)
	{
		GameObject root = Load(name);
		if (root == null)
			return;
		current = name;
		root.SetActive(true);
		bool was = enteringScene;
		enteringScene = true;
		try
		{
			Exchange(root);
			IGameScene scene = Handler<IGameScene>(root);
			if (scene != null)
				scene.OnEnterScene(param);
		}
		finally
		{
			enteringScene = was;
		}
	}

	static void LeaveScene(string name)
	{
		GameObject root = Root(name);
		if (root == null)
			return;
		IGameScene scene = Handler<IGameScene>(root);
		if (scene != null)
			scene.OnLeaveScene();
		root.SetActive(false);
	}

	static void Exchange(GameObject root)
	{
		IHandlerBase handler = Handler<IHandlerBase>(root);
		if (handler != null)
			handler.DoDataExchange();
	}

	static GameObject Load(string name)
	{
		GameObject root = Root(name);
		if (root != null)
			return root;
		Application.LoadLevelAdditive(name);
		root = GameObject.Find(name);
		if (root == null)
		{
			Debug.LogError("Scene: cannot load " + name);
			return null;
		}
		roots[name] = root;
		return root;
	}

	static GameObject Root(string name)
	{
		GameObject root;
		if (roots.TryGetValue(name, out root) && root != null)
			return root;
		return null;
	}

	static bool IsRoot(GameObject go)
	{
		foreach (GameObject root in roots.Values)
			if (root == go)
				return true;
		return false;
	}

	static T Handler<T>(GameObject root) where T : class
	{
		foreach (MonoBehaviour mb in root.GetComponents<MonoBehaviour>())
		{
			T handler = mb as T;
			if (handler != null)
				return handler;
		}
		return null;
	}

	// The active loaded root that holds a T.
	static GameObject FindHolder<T>() where T : Component
	{
		Sync();
		foreach (GameObject root in roots.Values)
			if (root != null && root.activeSelf && root.GetComponent<T>() != null)
				return root;
		return null;
	}

	static List<string> OpenOf(List<string> names)
	{
		List<string> open = new List<string>();
		foreach (string name in names)
		{
			GameObject root = Root(name);
			if (root != null && root.activeSelf)
				open.Add(name);
		}
		return open;
	}

	// A new world (the objects were destroyed) starts with no scenes.
	static void Sync()
	{
		if (manager != null || roots.Count == 0 && current == null && blocks.Count == 0)
			return;
		roots.Clear();
		history.Clear();
		popups.Clear();
		overlays.Clear();
		blocks.Clear();
		current = null;
		enteringScene = false;
	}

	static void Prepare()
	{
		Sync();
		if (manager == null)
		{
			manager = new GameObject("SceneManager");
			manager.AddComponent<EscapeWatcher>();
		}
	}

	static void PollEscape()
	{
		if (!EnableAndroidEscapeEvent || !Input.GetKeyDown(KeyCode.Escape))
			return;
		List<string> open = OpenOf(popups);
		string target = open.Count > 0 ? open[open.Count - 1] : current;
		GameObject root = target == null ? null : Root(target);
		if (root != null)
			root.SendMessage("OnEscape");
	}

	sealed class EscapeWatcher : MonoBehaviour
	{
		void Update()
		{
			PollEscape();
		}
	}
}
