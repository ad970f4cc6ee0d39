using UnityEngine;

namespace PriveLio
{
	public static class Widget
	{
		// A fresh copy of the prefab Resources "Prefabs/<T's name>", returned as its T component.
		public static T Create<T>() where T : Component
		{
			return ((GameObject)Object.Instantiate(Resources.Load("Prefabs/" + typeof(T).Name))).GetComponent<T>();
		}
	}
}
