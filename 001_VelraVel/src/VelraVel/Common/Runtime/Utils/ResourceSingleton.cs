/*
 * Gives a ScriptableObject type T one shared asset loaded through Unity's Resources system. Each
 * read of Instance runs LoadAsset, which loads only in play mode and only while nothing is cached,
 * so the first successful load is reused. T's ResourceSingletonAttribute decides where to look:
 * with no attribute, or with it set to the script folder, the asset is loaded by type name from a
 * Resources root; otherwise SavePath is turned into a path relative to a Resources folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using VelraVel.Common.Runtime.Attributes;
using UnityEngine;

namespace VelraVel.Common.Runtime.Utils
{
    public abstract class ResourceSingleton<T> : ScriptableObject where T : ScriptableObject
    {
        public const string DefaultResourcePath = "Assets/Resources";

        private static T _instance;

        public static T Instance
        {
            get
            {
                LoadAsset();
                return _instance;
            }
        }

        private static void LoadAsset()
        {
            // The attribute is looked up by reflection on every access, even when the instance is
            // already cached.
            ResourceSingletonAttribute resourceSingletonAttribute = Attribute.GetCustomAttribute(typeof(T), typeof(ResourceSingletonAttribute)) as ResourceSingletonAttribute;
            if (UnityEngine.Application.isPlaying && _instance == null)
            {
                if (resourceSingletonAttribute == null || resourceSingletonAttribute.SaveInScriptFolder)
                    _instance = UnityEngine.Resources.Load<T>(typeof(T).Name);
                else
                {
                    if (!string.IsNullOrEmpty(resourceSingletonAttribute.SavePath))
                    {
                        // Strips each run of folder segments that ends in a Resources folder,
                        // case-insensitively. For example, Assets/Resources/Settings becomes
                        // Settings, and Assets/Resources becomes empty.
                        string sanitizedPath = Regex.Replace(resourceSingletonAttribute.SavePath,
                            @"(\w+\/)+resources\/?", string.Empty, RegexOptions.IgnoreCase);
                        if (string.IsNullOrEmpty(sanitizedPath))
                        {
                            _instance = UnityEngine.Resources.Load<T>(typeof(T).Name);
                            if (_instance == null)
                                throw new ArgumentNullException(
                                    string.Format("Couldn't load asset of type {0} at path '{0}'", typeof(T).Name));
                        }
                        else
                        {
                            _instance = UnityEngine.Resources.Load<T>(Path.Combine(sanitizedPath, typeof(T).Name));
                            if (_instance == null)
                                throw new ArgumentNullException(
                                    string.Format("Couldn't load asset of type {0} at path '{1}'", typeof(T).Name,
                                        Path.Combine(sanitizedPath, typeof(T).Name)));
                        }
                    }
                }
            }
        }
    }
}
