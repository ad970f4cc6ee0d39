// Stands in for the Unity engine's scene and prefab loading: Application.LoadLevelAdditive(name) builds a root object
// named name holding <name>Handler; Resources.Load("Prefabs/<Type>") builds one holding <Type>. Inspector fields are
// filled as a saved scene would fill them, plus the short table below for what a scene holds beyond that.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
	internal static class Loader
	{
		// Key "Type.field" (or "Type" for the root object that holds Type). Value: specs separated by spaces:
		//   #N          a component/asset array of N elements (a component element gets the other specs)
		//   +Comp       the field's object also holds Comp (type name; skipped if no such type is loaded)
		//   own         the field is the holder's own component (added if missing)
		//   @other      the component sits on the object of the holder's field `other`
		//   @other.f    the field holds what field f of the holder's `other` holds
		//   /Name+A+B   the field's object has a child Name holding A and B
		//   ^other      the field's object sits under the object of the holder's field `other`
		//   >Method     the field's scrollbar or button sends Method to the scene root
		//   =X,Y        the field's object sits at local position (X, Y)
		//   [W,H]       the object's BoxCollider is W by H (also as a part of /Name+A+B)
		static readonly Dictionary<string, string> Table = new Dictionary<string, string>
		{
			// Scroll areas: each list's contents are its area's content container; the area's origin is
			// the top of the visible part, which its BoxCollider (resized by the list) measures, below a
			// 3-unit title (the store's from the top of the screen).
			{ "BuyPackageSceneHandler.scrollableArea", "+BoxCollider =0,7 [26,17]" },
			{ "InProgressSceneHandler.scrollableArea", "+BoxCollider =0,7 [26,17]" },
			{ "LevelSceneHandler.scrollableArea", "+BoxCollider =0,7 [26,17]" },
			{ "PackageSceneHandler.scrollableArea", "+BoxCollider =0,7 [26,17]" },
			{ "StoreSceneHandler.scrollableArea", "+BoxCollider =0,10 [26,20]" },
			{ "BuyPackageSceneHandler.contents", "@scrollableArea.contentContainer" },
			{ "InProgressSceneHandler.contents", "@scrollableArea.contentContainer" },
			{ "LevelSceneHandler.contents", "@scrollableArea.contentContainer" },
			{ "PackageSceneHandler.contents", "@scrollableArea.contentContainer" },
			{ "StoreSceneHandler.contents", "@scrollableArea.contentContainer" },
			// The store's pager heads its list (the 7.7 units the list leaves it): its page "Recommend"
			// shows a promoted pack and is a button; a press on it lets the finger page sideways. The pager
			// and the scroll area each take the drag through their own tk2dUIItem.
			{ "StoreSceneHandler.pager", "/Recommend+BoxCollider+tk2dUIItem+RecommendPackHandler+[25,7.7] =0,-6 ^contents" },
			{ "StoreSceneHandler.scrollableAreaXUiitem", "@pager" },
			{ "StoreSceneHandler.scrollableAreaYUiitem", "@scrollableArea" },
			// Store and purchase: the offline icons and package 0's description block draw.
			{ "RecommendPackHandler.wifi", "+tk2dSprite" }, { "MorePackageWidgetHandler.wifi", "+tk2dSprite" },
			{ "MorePackagePreviewHandler.wifi", "+tk2dSprite" }, { "BuyPackageSceneHandler.description", "+tk2dSprite" },
			{ "StoreSceneHandler.title", "+tk2dSprite" }, { "StoreSceneHandler.soldOut", "+tk2dSprite" },
			// Ten piece-count frames (read backwards), drawn by the frame's renderer.
			{ "ChoosePlaySceneHandler.pieceFrames", "#10" },
			{ "ChoosePlaySceneHandler.pieceFrame", "+MeshRenderer" },
			// Result stars, the loading block, and the side panels' "SideBG" measured for the slides.
			{ "PlaySceneHandler.star", "#3 +tk2dSprite" },
			{ "PlaySceneHandler.messageBlock", "+Loading" },
			{ "PlaySceneHandler.resultContainer", "/SideBG+BoxCollider+MeshRenderer" },
			{ "PlaySceneHandler.leftSideMenuContainer", "/SideBG+BoxCollider+MeshRenderer" },
			{ "PlaySceneHandler.rightSideMenuContainer", "/SideBG+BoxCollider+MeshRenderer" },
			{ "PuzzleCtrl.shadowGroup", "+MeshFilter +MeshRenderer ^puzzles" },
			// The board, its pictures and the pieces' container zoom and move with `puzzles`.
			{ "PuzzleCtrl.container", "^puzzles" },
			{ "PuzzleCtrl.board", "^puzzles" },
			{ "PuzzleCtrl.preview", "^puzzles" },
			{ "PuzzleCtrl.hintPreview", "^puzzles" },
			{ "Loading.message", "+TextMesh" },
			// A piece: its own collider (the ray finds the PieceHandler on the hit object), mesh and renderer;
			// shadow, edge and cache quads.
			{ "PieceHandler", "+MeshRenderer" },
			{ "PieceHandler.pieceCollider", "own" },
			{ "PieceHandler.filter", "own" },
			{ "PieceHandler.shadow", "+MeshFilter +MeshRenderer" },
			{ "PieceHandler.edge", "+MeshFilter +MeshRenderer" },
			{ "PieceHandler.cache", "+MeshFilter +MeshRenderer" },
			// Option scene's four piece-shape previews.
			{ "OptionSceneHandler.pieceShape1", "+MeshRenderer" }, { "OptionSceneHandler.filter1", "@pieceShape1" }, { "OptionSceneHandler.edge1", "+MeshFilter +MeshRenderer" },
			{ "OptionSceneHandler.pieceShape2", "+MeshRenderer" }, { "OptionSceneHandler.filter2", "@pieceShape2" }, { "OptionSceneHandler.edge2", "+MeshFilter +MeshRenderer" },
			{ "OptionSceneHandler.pieceShape3", "+MeshRenderer" }, { "OptionSceneHandler.filter3", "@pieceShape3" }, { "OptionSceneHandler.edge3", "+MeshFilter +MeshRenderer" },
			{ "OptionSceneHandler.pieceShape4", "+MeshRenderer" }, { "OptionSceneHandler.filter4", "@pieceShape4" }, { "OptionSceneHandler.edge4", "+MeshFilter +MeshRenderer" },
			// List tiles are buttons: OnClickSelf gets the tile's own tk2dUIItem.
			{ "LevelWidgetHandler", "+BoxCollider +tk2dUIItem" },
			{ "LevelWidgetHandler.boxCollider", "own" },
			{ "PackageHandler", "+BoxCollider +tk2dUIItem" },
			{ "PackageHandler.newGO", "+tk2dSprite" },
			{ "MorePackagePreviewHandler", "+BoxCollider +tk2dUIItem" },
			{ "MorePackageWidgetHandler", "+BoxCollider +tk2dUIItem" },
			{ "InProgressWidgetHandler", "+BoxCollider +tk2dUIItem" },
			// The piece-count slider tells the scene when it moves.
			{ "ChoosePlaySceneHandler.fieldHeightSlider", ">OnChangeScroll" },
			// Icons, checks and marks that the code only shows or hides: each draws a sprite.
			{ "Loading.circle", "+tk2dSprite" },
			{ "PackageHandler.lockObj", "+tk2dSprite" }, { "PackageHandler.wifi", "+tk2dSprite" },
			{ "PackageHandler.perfect", "+tk2dSprite" }, { "PackageHandler.starRate", "+tk2dSprite" },
			// Parts shown or hidden with their parent: the star rates' gauges and text.
			{ "PackageHandler.gage", "^starRate" },
			{ "LevelSceneHandler.gage", "^starRateObj" }, { "LevelSceneHandler.starRateText", "^starRateObj" },
			{ "LevelWidgetHandler.wifi", "+tk2dSprite" },
			{ "InProgressWidgetHandler.wifi", "+tk2dSprite" }, { "InProgressWidgetHandler.deleteBtn", "+tk2dSprite" },
			{ "InProgressSceneHandler.editBtn", "+tk2dSprite" }, { "InProgressSceneHandler.deleteUI", "+tk2dSprite" },
			{ "ChoosePlaySceneHandler.wifi", "+tk2dSprite" }, { "ChoosePlaySceneHandler.rotateCheck", "+tk2dSprite" },
			{ "ChoosePlaySceneHandler.cameraBtn", "+tk2dSprite" }, { "ChoosePlaySceneHandler.choosePhotoText", "+tk2dSprite" },
			{ "OptionSceneHandler.bgmCheck", "+tk2dSprite" }, { "OptionSceneHandler.sfxCheck", "+tk2dSprite" },
			{ "OptionSceneHandler.showPuzzlePreviewCheck", "+tk2dSprite" }, { "OptionSceneHandler.showPieceShadowCheck", "+tk2dSprite" },
			{ "OptionSceneHandler.showTimeCheck", "+tk2dSprite" }, { "OptionSceneHandler.organizedScatterCheck", "+tk2dSprite" },
			{ "IntroSceneHandler.playBtn", "+tk2dSprite" }, { "IntroSceneHandler.touchToStart", "+tk2dSprite" },
			{ "LeftSideMenuOverlayHandler.pauseBtn", "+tk2dSprite" }, { "LeftSideMenuOverlayHandler.edgeBtn", "+tk2dSprite" },
			{ "LeftSideMenuOverlayHandler.hintPreviewBtn", "+tk2dSprite" }, { "LeftSideMenuOverlayHandler.optionBtn", "+tk2dSprite" },
			{ "LeftSideMenuOverlayHandler.commingSoonBtn", "+tk2dSprite" }, { "LeftSideMenuOverlayHandler.scatterBtn", "+tk2dSprite" },
		};

		const int MaxDepth = 3;
		static readonly Dictionary<Type, GameObject> prefabs = new Dictionary<Type, GameObject>();

		internal static void Reset() { prefabs.Clear(); }

		// The prefab kept for Resources.Load: outside the world, inactive.
		internal static GameObject Prefab(Type t)
		{
			GameObject p;
			if (!prefabs.TryGetValue(t, out p) || p.destroyed) prefabs[t] = p = BuildPrefab(t, false);
			return p;
		}

		internal static GameObject BuildPrefab(Type t, bool active)
		{
			var go = Build(t.Name, t, active);
			go.prefabType = t;
			if (!active)
			{
				var stack = new Stack<GameObject>();
				stack.Push(go);
				while (stack.Count > 0)
				{
					var g = stack.Pop();
					Runtime.Objects.Remove(g);
					foreach (var c in g.transform.children) stack.Push(c.gameObject);
				}
			}
			return go;
		}

		internal static void LoadScene(string name)
		{
			var t = Runtime.FindType(name + "Handler");
			if (t == null || !typeof(Component).IsAssignableFrom(t))
				Debug.LogError("LoadLevelAdditive: no component " + name + "Handler");
			var root = Build(name, t != null && typeof(Component).IsAssignableFrom(t) ? t : null, true);
			// Unity finishes loading a level before anything uses it, so its scripts have started
			// (Start) by the time the loader's caller enters it.
			Runtime.StartUnder(root);
		}

		// Built inactive, so Awake/OnEnable run once everything is in place.
		static GameObject Build(string rootName, Type compType, bool active)
		{
			var root = new GameObject(rootName);
			root.SetActive(false);
			if (compType != null)
			{
				var filled = new HashSet<Component>();
				root.AddComponent(compType);
				ApplySpec(root, Spec(compType.Name), 0, filled);
				FillAll(root, 0, filled);
			}
			if (active) root.SetActive(true);
			return root;
		}

		static string Spec(string key) { string s; return Table.TryGetValue(key, out s) ? s : ""; }
		static bool Has(string spec, string token) { return Array.IndexOf(spec.Split(' '), token) >= 0; }

		static void FillAll(GameObject go, int depth, HashSet<Component> filled)
		{
			foreach (var c in go.components.ToArray())
				if (c is MonoBehaviour && filled.Add(c)) Fill((MonoBehaviour)c, depth, filled);
		}

		static IEnumerable<FieldInfo> InspectorFields(Type type)
		{
			var chain = new List<Type>();
			for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) chain.Insert(0, t);
			foreach (var t in chain)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsLiteral) continue;
					if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField)) == null) continue;
					if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					yield return f;
				}
		}

		static void Fill(MonoBehaviour owner, int depth, HashSet<Component> filled)
		{
			if (depth > MaxDepth) return;
			var later = new List<KeyValuePair<FieldInfo, string>>();
			foreach (var f in InspectorFields(owner.GetType()))
			{
				string spec = Spec(owner.GetType().Name + "." + f.Name);
				if (Has(spec, "own") || spec.StartsWith("@")) { later.Add(new KeyValuePair<FieldInfo, string>(f, spec)); continue; }
				if (f.GetValue(owner) != null) continue;
				var v = MakeValue(owner, f, spec, depth, filled);
				if (v != null) f.SetValue(owner, v);
			}
			foreach (var kv in later)
			{
				var f = kv.Key;
				GameObject holder = owner.gameObject;
				if (kv.Value.StartsWith("@"))
				{
					// "@other.field": the object held in that field of the component in `other`.
					string[] path = kv.Value.Substring(1).Split('.');
					var other = owner.GetType().GetField(path[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					var o = other == null ? null : other.GetValue(owner);
					if (path.Length > 1 && o != null)
					{
						var inner = o.GetType().GetField(path[1]);
						o = inner == null ? null : inner.GetValue(o);
						if (f.FieldType == typeof(GameObject)) { f.SetValue(owner, o); continue; }
					}
					holder = o is GameObject ? (GameObject)o : o is Component ? ((Component)o).gameObject : null;
					if (holder == null) continue;
				}
				if (!typeof(Component).IsAssignableFrom(f.FieldType)) continue;
				var c = holder.GetComponent(f.FieldType) ?? holder.AddComponent(Concrete(f.FieldType));
				f.SetValue(owner, c);
			}
			foreach (var f in InspectorFields(owner.GetType()))
			{
				string under = Array.Find(Spec(owner.GetType().Name + "." + f.Name).Split(' '), tok => tok.StartsWith("^"));
				if (under == null) continue;
				var other = owner.GetType().GetField(under.Substring(1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				GameObject child = ObjectOf(f.GetValue(owner)), parent = other == null ? null : ObjectOf(other.GetValue(owner));
				if (child != null && parent != null) child.transform.SetParent(parent.transform, false);
			}
		}

		static GameObject ObjectOf(object o) { return o is GameObject ? (GameObject)o : o is Component ? ((Component)o).gameObject : null; }

		static Type Concrete(Type t)
		{
			if (t == typeof(Renderer)) return typeof(MeshRenderer);
			if (t == typeof(Collider)) return typeof(BoxCollider);
			if (t == typeof(Texture)) return typeof(Texture2D);
			return t;
		}

		static bool IsAsset(Type t)
		{
			return t == typeof(Material) || t == typeof(Texture) || t == typeof(Texture2D) || t == typeof(Shader)
				|| t == typeof(Mesh) || t == typeof(AudioClip) || t == typeof(TextAsset);
		}
		static Object Blank(Type t, string name)
		{
			if (t == typeof(Material)) return new Material((Shader)null) { name = name };
			if (t == typeof(Texture) || t == typeof(Texture2D)) return new Texture2D(2, 2) { name = name };
			if (t == typeof(Shader)) return Shader.Find(name);
			if (t == typeof(Mesh)) return new Mesh { name = name };
			if (t == typeof(AudioClip)) return new AudioClip { name = name };
			return new TextAsset { name = name };
		}

		static GameObject NewChild(Transform parent, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			return go;
		}

		static object MakeValue(MonoBehaviour owner, FieldInfo f, string spec, int depth, HashSet<Component> filled)
		{
			var ft = f.FieldType;
			if (ft == typeof(GameObject))
			{
				var go = NewChild(owner.transform, f.Name);
				ApplySpec(go, spec, depth + 1, filled);
				return go;
			}
			if (typeof(Component).IsAssignableFrom(ft))
			{
				var made = MakeComponent(owner.transform, f.Name, ft, spec, depth, filled);
				foreach (var tok in spec.Split(' '))
					if (tok.StartsWith(">") && made != null) Wire(made, owner.transform.root.gameObject, tok.Substring(1));
				return made;
			}
			if (IsAsset(ft)) return Blank(ft, f.Name);
			if (ft.IsArray)
			{
				var el = ft.GetElementType();
				bool comp = typeof(Component).IsAssignableFrom(el);
				if (!(comp || el == typeof(GameObject) || IsAsset(el))) return null;
				int n = 0;
				foreach (var tok in spec.Split(' ')) if (tok.StartsWith("#")) int.TryParse(tok.Substring(1), out n);
				var arr = Array.CreateInstance(el, n);
				for (int i = 0; i < n; i++)
				{
					string name = f.Name + "[" + i + "]";
					object v = el == typeof(GameObject) ? NewChild(owner.transform, name)
						: comp ? (object)MakeComponent(owner.transform, name, el, spec, depth, filled) : Blank(el, name);
					arr.SetValue(v, i);
				}
				return arr;
			}
			return null;
		}

		// A child named for the field holding the component (a Camera also gets a tk2dCamera when that type exists).
		static Component MakeComponent(Transform parent, string name, Type ft, string spec, int depth, HashSet<Component> filled)
		{
			var child = NewChild(parent, name);
			Component c;
			if (ft == typeof(Transform)) c = child.transform;
			else if (ft.IsAbstract && Concrete(ft) == ft) c = null;
			else c = child.AddComponent(Concrete(ft));
			if (ft == typeof(Camera))
			{
				var tk = Runtime.FindType("tk2dCamera");
				if (tk != null && typeof(Component).IsAssignableFrom(tk)) child.AddComponent(tk);
			}
			ApplySpec(child, spec, depth + 1, filled);
			FillAll(child, depth + 1, filled);
			return c;
		}

		static void ApplySpec(GameObject go, string spec, int depth, HashSet<Component> filled)
		{
			foreach (var tok in spec.Split(' '))
			{
				if (tok.StartsWith("/"))
				{
					var parts = tok.Substring(1).Split('+');
					var child = NewChild(go.transform, parts[0]);
					for (int i = 1; i < parts.Length; i++) ApplyToken(child, parts[i].StartsWith("[") ? parts[i] : "+" + parts[i]);
					FillAll(child, depth + 1, filled);
				}
				else ApplyToken(go, tok);
			}
			FillAll(go, depth, filled);
		}

		// +Comp, [W,H] or =X,Y (see the table).
		static void ApplyToken(GameObject go, string tok)
		{
			if (tok.StartsWith("+")) { AddNamed(go, tok.Substring(1)); return; }
			if (!tok.StartsWith("[") && !tok.StartsWith("=")) return;
			string[] xy = tok.Trim('[', ']', '=').Split(',');
			var v = new Vector3(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture), 0f);
			if (tok.StartsWith("=")) go.transform.localPosition = v;
			else go.GetComponent<BoxCollider>().size = new Vector3(v.x, v.y, 1f);
		}

		// Sets the component's sendMessageTarget and its SendMessageOn...MethodName field.
		static void Wire(Component c, GameObject target, string method)
		{
			foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (f.Name == "sendMessageTarget") f.SetValue(c, target);
				else if (f.FieldType == typeof(string) && f.Name.StartsWith("SendMessageOn") && f.Name.EndsWith("MethodName")) f.SetValue(c, method);
			}
		}

		static void AddNamed(GameObject go, string typeName)
		{
			var t = Runtime.FindType(typeName);
			if (t == null || !typeof(Component).IsAssignableFrom(t)) return;
			if (go.GetComponent(t) == null) go.AddComponent(t);
		}
	}
}
