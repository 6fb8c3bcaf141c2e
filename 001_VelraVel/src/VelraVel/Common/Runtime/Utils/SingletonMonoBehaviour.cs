/*
 * Keeps one live component of type T per derived class, where a SingletonAttribute on T chooses
 * how that component is found or created and how duplicates are removed. GetInstance returns the
 * stored component, or else tries each creation strategy from the attribute in priority order and
 * logs errors only for the last one. The static fields are shared by every object of one closed
 * generic type, so each subclass has its own instance, flags and life cycle. Awake adopts or
 * removes copies that Unity creates, OnDestroy runs CleanUp and clears the instance, and Init
 * calls Initialise before GetInstance hands the component out.
 */
using System;
using VelraVel.Common.Runtime.Attributes;
using VelraVel.Common.Runtime.ExtensionMethods;
using UnityEngine;
using Object = UnityEngine.Object;

namespace VelraVel.Common.Runtime.Utils
{
    /// <summary>
    /// The constraint makes T the derived class itself, so the statics below and the attribute
    /// lookups all refer to that subclass.
    /// </summary>
    public abstract class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
    {
        /// <summary>
        /// Unity's overloaded equality makes a destroyed component compare equal to null here, so a
        /// destroyed instance is treated as absent.
        /// </summary>
        private static T _instance;

        protected SingletonMonoBehaviour()
        {
            
        }
        
        /// <summary>
        /// Reading goes through GetInstance and may create the instance; writing needs the
        /// attribute and its AllowSetInstance flag.
        /// </summary>
        public static T Instance
        {
            get => GetInstance();
            set
            {
                if (IsDisposed)
                {
                    Debug.LogErrorFormat("{0} is disposed, you cannot set the instance.", typeof(T).Name);
                    return;
                }

                if (Attribute.GetCustomAttribute(typeof(T), typeof(SingletonAttribute)) is not SingletonAttribute attribute)
                {
                    Debug.LogErrorFormat("Cannot find Singleton attribute on {0}.", typeof(T).Name);
                    return;
                }

                // Replacing the instance is opt-in per type through AllowSetInstance; the old
                // instance is not destroyed here, and the new one is initialised on first access.
                if (attribute.AllowSetInstance)
                {
                    _instance = value;
                    // Clearing the flag makes the next GetInstance call Init on the new value.
                    IsInitialised = false;
                }
                else
                {
                    Debug.LogErrorFormat("{0} is not allowed to set instance. Please set the AllowSetInstance flag to true to enable this feature.", typeof(T).Name);
                }
            }
        }

        /// <summary>
        /// Set in OnDestroy when the live instance goes away; while true, GetInstance returns null
        /// and the setter refuses, until a DestroyOnLoad instance is destroyed and clears it again.
        /// </summary>
        protected static bool IsDisposed { get; private set; }
        private static bool IsInitialised { get; set; }

        /// <summary>
        /// Returns true only when _instance holds a usable component; on failure it logs only when
        /// warn is set, and it leaves no new GameObject behind when AddComponent fails.
        /// </summary>
        private static bool TryGenerateInstance(SingletonAttribute.Type type, bool destroyOnLoad, HideFlags hideFlags, bool overrideHideFlags, string resourcesLoadPath, bool warn)
        {
            switch (type)
            {
                case SingletonAttribute.Type.ExistsInScene:
                    // FindObjectOfType returns null when no active object of type T is loaded,
                    // which makes this strategy fail.
                    _instance = FindObjectOfType<T>();
                    
                    if (_instance == null)
                    {
                        if (warn)
                        {
                            Debug.LogErrorFormat("Cannot find an object of type {0}. Please add one to the scene.", typeof(T).Name);    
                        }
                        
                        return false;
                    }

                    if (overrideHideFlags)
                    {
                        _instance.hideFlags = hideFlags;
                    }
                    break;
                case SingletonAttribute.Type.LoadedFromResources:
                    if (string.IsNullOrEmpty(resourcesLoadPath))
                    {
                        if (warn)
                        {
                            Debug.LogErrorFormat("SingletonAttribute.ResourcesLoadPath is not a valid Resources location in {0}.",
                            typeof(T).Name);
                        }
                        
                        return false;
                    }
                    
                    var prefab = Resources.Load<T>(resourcesLoadPath);
                    if (prefab == null)
                    {
                        if (warn)
                        {
                            Debug.LogErrorFormat("Failed to load prefab with {0} component attached to it from folder Resources/{1}. Please add a prefab with the component to that location, or update the location.",
                            typeof(T).Name, resourcesLoadPath);
                        }
                        
                        return false;
                    }
                    
                    // _instance becomes the T component on the new clone, not the prefab asset
                    // itself.
                    _instance = Instantiate(prefab);
                    if (_instance == null)
                    {
                        if (warn)
                        {
                            Debug.LogErrorFormat("Failed to create instance of prefab {0} with component {1}. Please check your memory constraints.",
                            prefab, typeof(T).Name);
                        }
                        
                        return false;
                    }

                    if (overrideHideFlags)
                    {
                        _instance.hideFlags = hideFlags;
                    }
                    break;
                case SingletonAttribute.Type.CreateOnNewGameObject:
                    GameObject go;
                    if (overrideHideFlags)
                    {
                        // The extension method builds the GameObject's name from the type name.
                        go = new GameObject(typeof(T).Name.AddSpaceBeforeCapitalLetter(true))
                        {
                            hideFlags = hideFlags
                        };
                    }
                    else
                    {
                        go = new GameObject(typeof(T).Name.AddSpaceBeforeCapitalLetter(true));
                    }

                    if (go == null)
                    {
                        if (warn)
                        {
                            Debug.LogErrorFormat("Failed to create gameobject for instance of {0}. Please check your memory constraints.", typeof(T).Name);
                        }
                        
                        return false;
                    }
                    
                    _instance = go.AddComponent<T>();
                    if (_instance == null)
                    {
                        if (warn)
                        {
                            Debug.LogErrorFormat("Failed to add component of {0} to new gameobject. Please check your memory constraints.", typeof(T).Name);    
                        }
                        
                        // Removes the empty GameObject so a failed attempt does not leave an
                        // orphan in the scene.
                        Destroy(go);
                        return false;
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // DontDestroyOnLoad is applied to the root, so the whole hierarchy holding the
            // instance survives scene loads.
            if (!destroyOnLoad)
            {
                DontDestroyOnLoad(_instance.transform.root);    
            }

            // Init runs Initialise and marks the instance initialised before any caller receives
            // it.
            _instance.Init();
            return true;
        }
        
        protected static T GetInstance()
        {
            if (IsDisposed)
            {
                Debug.LogErrorFormat("{0} is disposed, you cannot get the instance.", typeof(T).Name);
                return null;
            }
            
            // A value from the setter or from Awake may not have been initialised yet, so Init
            // runs here on first access.
            if (_instance != null) // Already assigned
            {
                if (!IsInitialised)
                {
                    _instance.Init();
                }
                
                return _instance;
            }

            // Without the attribute it falls back to the first object in the scene or a new
            // GameObject, and always keeps it across scene loads.
            if (Attribute.GetCustomAttribute(typeof(T), typeof(SingletonAttribute)) is not SingletonAttribute attribute)
            {
                Debug.LogWarningFormat("Cannot find Singleton attribute on {0}.", typeof(T).Name);

                var instanceInScene = FindObjectOfType<T>();
                if (instanceInScene == null)
                {
                    instanceInScene = new GameObject(typeof(T).Name.AddSpaceBeforeCapitalLetter(true)).AddComponent<T>();
                }

                _instance = instanceInScene;
                DontDestroyOnLoad(_instance.transform.root);  
                _instance.Init();
                return _instance;
            }

            // For example, with priority {ExistsInScene, CreateOnNewGameObject} the scene search
            // fails silently at i = 0, and only the new GameObject attempt at i = 1 may log. If
            // every strategy fails, or the array is empty, null is returned.
            for (int i = 0; i < attribute.SingletonTypePriority.Length; i++)
            {
                if (TryGenerateInstance(attribute.SingletonTypePriority[i], attribute.DestroyOnLoad, attribute.HideFlags,
                        attribute.OverrideHideFlags, attribute.ResourcesLoadPath,
                        warn: (i == attribute.SingletonTypePriority.Length - 1)))
                {
                    break;
                }
            }

            return _instance;
        }

        /// <summary>
        /// Runs for every copy Unity creates, including ones made by TryGenerateInstance, which
        /// already match _instance.
        /// </summary>
        private void Awake()
        {
            // Handle attempting to destroy the live instance, cancel.
            if (_instance == this) { return; }
            
            // The attribute can be null here, and every use below checks for that.
            var attribute = Attribute.GetCustomAttribute(typeof(T), typeof(SingletonAttribute)) as SingletonAttribute;

            // Handle there being no live instance.
            if (_instance == null && !IsDisposed)
            {
                // If this is destroy on load, then it is the instance for whatever scene it exists on, then leave.
                if (attribute != null && attribute.DestroyOnLoad)
                {
                    return;
                }
                
                // If this isn't destroy on load, we can assume it is supposed to be the singleton instance, and just didn't exist to be set during Get Instance.
                _instance = GetComponent<T>();
                DontDestroyOnLoad(transform.root);
                return;
            }

            // The count includes the Transform, so 2 means the GameObject holds only the Transform
            // and this component.
            int componentCount = GetComponents<Component>().Length;
            if (attribute == null)
            {
                // With no attribute, a GameObject holding only this duplicate is removed whole;
                // otherwise only the component goes, so other components survive.
                if (componentCount == 2)
                {
                    Destroy(gameObject);
                }
                else
                {
                    Destroy(this);
                }
            } 
            else if (attribute.DestroyComponentOnly && componentCount > 2)
            {
                Destroy(this);
            }
            else if (attribute.DestroyComponentOnly == false || componentCount <= 2)
            {
                Destroy(gameObject);
            }
        }
        
        private void OnDestroy()
        {
            // A duplicate being destroyed, or a copy that never was the live instance, must not run
            // CleanUp or clear the live instance.
            if (_instance != this) { return; }
            
            // CleanUp runs before the static reference is cleared, so subclasses can still reach
            // their own state.
            CleanUp();
            
            _instance = null;
            
            // You can always get the live instance back, this is useful.
            if (Attribute.GetCustomAttribute(typeof(T), typeof(SingletonAttribute)) is SingletonAttribute attribute && attribute.DestroyOnLoad)
            {
                // DestroyOnLoad types stay available, so a later GetInstance can create them
                // again; other types refuse further access after their instance is destroyed.
                IsDisposed = false;
            }
            else
            {
                IsDisposed = true;
            }
        }

        /// <summary>
        /// Hooks for subclasses: Initialise runs from Init, and CleanUp runs only when the live
        /// instance is destroyed.
        /// </summary>
        protected virtual void Initialise() {}
        protected virtual void CleanUp() {}

        /// <summary>
        /// Sets the flag after Initialise returns, so an exception in Initialise leaves the
        /// instance marked as uninitialised.
        /// </summary>
        private void Init()
        {
            Initialise();
            IsInitialised = true;
        }
    }
}
