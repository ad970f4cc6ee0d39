// Stands in for the ads service (the type of PriveLio.Context.BADManager): starting it only logs.
using UnityEngine;

namespace PriveLio
{
	public class BADManager
	{
		public void StartAdManager()
		{
			Debug.Log("ads started");
		}
	}
}
