using UnityEngine;

// One live instance of T: Instance finds it (or makes an object holding it); a second one destroys
// itself when it checks IsValid().
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = (T)Object.FindObjectOfType(typeof(T));
				if (instance == null)
					instance = new GameObject(typeof(T).Name).AddComponent<T>();
			}
			return instance;
		}
	}

	protected virtual void Awake()
	{
		if (instance == null)
			instance = this as T;
	}

	// False for a duplicate, which is then destroyed.
	protected bool IsValid()
	{
		if (instance == null)
			instance = this as T;
		if (instance == this)
			return true;
		Destroy(this);
		return false;
	}
}
