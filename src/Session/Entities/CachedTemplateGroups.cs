using System.Collections.Generic;
using Game.Session.Entities.Config;

namespace Game.Session.Entities
{
    /// <summary>
    /// A list of name prefixes whose matching templates are gathered once and then reused.
    /// </summary>
    public class CachedTemplateGroups : List<string>
    {
        public CachedTemplateGroups()
        {
        }

        public List<EntityTemplate> GetCachedTemplates()
        {
            // The first call builds the cache; prefixes added after that are never picked up.
            if (_cached == null)
            {
                _cached = new List<EntityTemplate>();
                FindTemplatesByPrefixes(this, _cached);
            }
            
            return _cached;
        }

        private static void FindTemplatesByPrefixes( List<string> prefixes, List<EntityTemplate> results )
        {
            var count = prefixes.Count;

            for (var i = 0; i < count; i++)
            {
                // The set drops templates matched by more than one prefix, so each appears once in
                // the result.
                tmpl_hash.UnionWith(Game.ctx.entityman.GetCachedTemplatesByPrefix(prefixes[i]));
            }
            
            results.AddRange(tmpl_hash);
            
            // The set is shared by every instance, so it must be emptied before the next call.
            tmpl_hash.Clear();
        }
        
        private List<EntityTemplate> _cached;

        #region Statics

        private static readonly HashSet<EntityTemplate> tmpl_hash = new HashSet<EntityTemplate>();
        
        #endregion
    }
}
