using Game.Session.Entities.Components;
using Game.Util;
using System.Collections.Generic;

namespace Game.Services.Settings
{
	/// <summary>
	/// Notification tuning looked up by type through a lazily built cache.
	/// </summary>
	public class NotifSettings
	{
		public List<NotifDefinition> entries;
		private DictionaryCacheForList<NotifType, NotifDefinition> _cache;

		public NotifDefinition Find(NotifType type)
		{
			if (entries == null)
			{
				Logger.Error("Prematurely queried notif settings: " + type);
				return null;
			}

			if(_cache == null)
				_cache = new DictionaryCacheForList<NotifType, NotifDefinition>(entries, NotifDefinition.Matcher);

			return _cache.Get(type);
		}
	}
}
