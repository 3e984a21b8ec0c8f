/*
 * Caches Resources.Load results by type and path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TeldeVik.MvcGui
{
	/// <summary>
	/// Resources.Load, loaded once a name.
	/// </summary>
	public static class ResourceCache
	{
		private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object
		{
			// The type name is part of the key, so one path loaded as two types gets two entries.
			string key = typeof(T).Name + ":" + path;
			// Unity's null check also catches destroyed objects and stored failed loads, which are
			// loaded again.
			if (!cache.TryGetValue(key, out Object loaded) || loaded == null)
			{
				loaded = Resources.Load<T>(path);
				cache[key] = loaded;
			}
			return loaded as T;
		}
	}
}
