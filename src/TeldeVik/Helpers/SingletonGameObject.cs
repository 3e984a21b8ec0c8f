using UnityEngine;

namespace TeldeVik.Helpers
{
	/// <summary>
	/// MonoBehaviour singleton: the scene's one, else one on a new GameObject.
	/// </summary>
	public class SingletonGameObject<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T instance;

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<T>();
				}
				if (instance == null)
				{
					instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
				return instance;
			}
		}

		protected virtual void Awake()
		{
			if (instance == null)
			{
				instance = this as T;
			}
		}
	}
}
