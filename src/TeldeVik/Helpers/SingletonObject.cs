using System;

namespace TeldeVik.Helpers
{
	/// <summary>
	/// Plain class singleton. The instance is made on first use, through a protected or public
	/// parameterless constructor.
	/// </summary>
	public class SingletonObject<T> where T : class
	{
		private static readonly object instanceLock = new object();
		private static T instance;

		public static T Instance
		{
			get
			{
				lock (instanceLock)
				{
					if (instance == null)
					{
						instance = (T)Activator.CreateInstance(typeof(T), true);
					}
					return instance;
				}
			}
		}

		protected SingletonObject()
		{
		}
	}
}
