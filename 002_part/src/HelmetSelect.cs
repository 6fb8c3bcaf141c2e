/*
 * Shows a preview of a helmet chosen by id and can make that preview the equipped helmet. Previews
 * live as children of a container, named after their helmet asset. A matching child is shown and
 * every other one hidden; a missing one is instantiated and reset to the container's origin. The
 * id is remembered only when it matches an item in the collection.
 */
using UnityEngine;

public class HelmetSelect : MonoBehaviour
{
    [SerializeField]
    private HelmetCollection _helmetCollection;

    [SerializeField]
    private Transform _previewContainer;

    string _previewHelmetId;

    public void PreviewHelmet(string uniqueId)
    {
        if (_helmetCollection == null || _previewContainer == null)
            return;

        if (string.IsNullOrEmpty(uniqueId))
            return;

        HelmetItem selectedHelmetItem = null;

        //check if we already have this preview, if yes show that, hide the other
        foreach (HelmetItem item in _helmetCollection.HelmetItems)
        {
            if (!item.UniqueId.Equals(uniqueId))
                continue;

            selectedHelmetItem = item;
            break;
        }

        if (selectedHelmetItem == null)
            return;

        _previewHelmetId = uniqueId;

        //if we don't we need to instantiate it
        bool previewFound = false;
        foreach (Transform preview in _previewContainer)
        {
            // Matching is by name, so two helmets whose assets share a name would share one
            // preview.
            if (preview.name.Equals(selectedHelmetItem.Helmet.name))
            {
                previewFound = true;
                preview.gameObject.SetActive(true);
            }
            else
            {
                preview.gameObject.SetActive(false);
            }
        }

        if (previewFound)
            return;

        // The copy takes the asset's name, without "(Clone)", so later calls find it.
        GameObject go = Instantiate(selectedHelmetItem.Helmet);
        go.name = selectedHelmetItem.Helmet.name;
        go.transform.parent = _previewContainer;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
    }

    public void EquipPreviewHelmet()
    {
        if (string.IsNullOrEmpty(_previewHelmetId))
            return;

        // Nothing is equipped until a valid preview has been chosen.
        HelmetVisuals.HelmetId = _previewHelmetId;
    }
}
