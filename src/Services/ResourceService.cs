/*
 * Loads shared engine resources such as effect prefabs once and hands out the same object on
 * every later request; Release forgets them all.
 */
using System.Collections.Generic;
using MideTra.Services;
using UnityEngine;

namespace Game.Services
{
    public class ResourceService : IService
    {
        private Dictionary<string, Object> _resources;

        public void Initialize()
        {
            _resources = new Dictionary<string, Object>();
        }

        public void Release()
        {
            _resources = null;
        }

        public Object GetOrLoadGlobalResource(string path)
        {
            Object resource;
            if (!_resources.TryGetValue(path, out resource))
            {
                resource = Resources.Load(path);
                _resources.Add(path, resource);
            }
            return resource;
        }
    }
}
