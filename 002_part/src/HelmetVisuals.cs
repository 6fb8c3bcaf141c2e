/*
 * Shows the helmet the player chose on a rider's helmet mount. The chosen id is kept in a static
 * field backed by PlayerPrefs, so it lasts across sessions. On enable, the id is matched against
 * the helmet collection. The mount child named like that helmet's prefab is shown and the others
 * hidden, and the prefab is spawned under the mount when no such child exists.
 */
using UnityEngine;

public class HelmetVisuals : MonoBehaviour
{
    [SerializeField]
    private Transform _helmetParent;

    [SerializeField]
    private HelmetCollection _helmetCollection;

    /// <summary>
    /// This cache is shared by all instances and is filled from PlayerPrefs only while it is empty.
    /// </summary>
    private static string _helmetId;
    
    public static string HelmetId
    {
        get
        {
            return RetrieveHelmetId();
        }
        set
        {
            StoreHelmetId(value);
        }
    }

    private void OnEnable()
    {
        if (_helmetParent == null)
        {
            return;
        }
        
        if (_helmetCollection == null)
        {
            _helmetCollection = HelmetCollection.Instance;
        }

        if (_helmetCollection == null)
        {
            return;
        }

        Debug.Log("helmet id" + HelmetId);

        if (string.IsNullOrEmpty(HelmetId))
        {
            return;
        }
        
        HelmetItem helmetItem = null;
        // The first item whose UniqueId equals the id is used.
        foreach(HelmetItem item in _helmetCollection.HelmetItems)
        {
            if (!item.UniqueId.Equals(HelmetId))
            {
                continue;
            }

            helmetItem = item;
            break;
        }

        if (helmetItem == null)
        {
            return;
        }

        var helmetFound = false;

        foreach (Transform child in _helmetParent)
        {
            // Matching is by object name, so every child with that name is shown.
            if (child.name.Equals(helmetItem.Helmet.name))
            {
                helmetFound = true;
                child.gameObject.SetActive(true);
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }

        if (helmetFound)
        {
            return;
        }


        // Reaching here means no child had the prefab's name; the clone takes that name, so a
        // later enable finds it instead of instantiating again.
        var newHelmet = Instantiate(helmetItem.Helmet);
        newHelmet.name = helmetItem.Helmet.name;
        newHelmet.transform.parent = _helmetParent;
        newHelmet.transform.localPosition = Vector3.zero;
        newHelmet.transform.localRotation = Quaternion.identity;
        newHelmet.transform.localScale = Vector3.one;
    }

    private static string RetrieveHelmetId()
    {
        Debug.Log("Retrieving id");

        // An empty cache falls through to PlayerPrefs; a missing key returns an empty string and
        // caches nothing.
        if (!string.IsNullOrEmpty(_helmetId))
        {
            return _helmetId;
        }

        if (!PlayerPrefs.HasKey("helmet-id"))
        {
            return string.Empty;
        }

        _helmetId = PlayerPrefs.GetString("helmet-id");

        return _helmetId;
    }

    private static void StoreHelmetId(string helmetId)
    {
        // Storing the id already cached skips the PlayerPrefs write.
        if (_helmetId != null && _helmetId.Equals(helmetId))
        {
            return;
        }

        _helmetId = helmetId;

        Debug.Log("Saving id " + _helmetId);

        PlayerPrefs.SetString("helmet-id", _helmetId);
    }
}
