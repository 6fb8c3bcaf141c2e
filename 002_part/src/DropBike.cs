/*
 * Puts a motorcycle's parts back into their first recorded pose whenever a skin is selected. The
 * whole hierarchy under the body is recorded breadth-first on the first enable. Restoration walks
 * it in the same breadth-first order and matches entries by their position in the list. The skin
 * event subscription follows enable and disable.
 */
using System.Collections.Generic;
using UnityEngine;
using VelraVel.Common.Runtime.Utils;

public class DropBike : MonoBehaviour
{
    [SerializeField]  Transform _motorcycleBody;
    VehicleSelectManager _vehicleSelectManager;
    List<SimpleTransform> _originalTransforms;

    private void OnEnable()
    {
        // The original pose is saved once, so a later enable does not save a dropped one.
        if (_originalTransforms == null)
            SaveTransformBreadthFirst(_motorcycleBody);

        _vehicleSelectManager = SingletonMonoBehaviour<VehicleSelectManager>.Instance;

        _vehicleSelectManager.OnSkinSelected += HandleOnSkinSelected;
    }

    private void OnDisable()
    {
        if (_vehicleSelectManager == null)
            return;

        _vehicleSelectManager.OnSkinSelected -= HandleOnSkinSelected;
    }

    private void HandleOnSkinSelected(VehicleSkinItem vehicleSkinItem)
    {
        if (_motorcycleBody == null)
            return;

        RestoreTransformsBreadthFirst(_motorcycleBody);
    }

    void SaveTransformBreadthFirst(Transform root)
    {
        _originalTransforms = new List<SimpleTransform>();

        Queue<Transform> q = new Queue<Transform>();
        q.Enqueue(root);

        while (q.Count > 0)
        {
            Transform originalTransform = q.Dequeue();
            _originalTransforms.Add(new SimpleTransform(originalTransform));

            for (int i = 0; i < originalTransform.childCount; ++i)
            {
                q.Enqueue(originalTransform.GetChild(i));
            }
        }
    }

    void RestoreTransformsBreadthFirst(Transform root)
    {
        // i counts every visited transform, root included, so it stays aligned with the saved
        // list. This needs the same children in the same order as when the pose was saved.
        int i = 0;
        Queue<Transform> q = new Queue<Transform>();

        q.Enqueue(root);

        while (q.Count > 0)
        {
            Transform t = q.Dequeue();

            // The root keeps its current pose; only its descendants are reset.
            if (t != root)
            {
                t.localPosition = _originalTransforms[i].Position;
                t.localRotation = _originalTransforms[i].Rotation;
                t.localScale = _originalTransforms[i].Scale;
            }

            for (int j = 0; j < t.childCount; ++j)
            {
                q.Enqueue(t.GetChild(j));
            }

            i++;
        }
    }
}
