// Stands in for the ads service (the type of PriveLio.Context.BADManager): starting it only logs.
using UnityEngine;

namespace PriveLio
{
	public class BADManager
	{
		public bool IsStarted;

		public void StartAdManager()
		{
			IsStarted = true;
			Debug.Log("ads started");
		}
	}
}
