/*
 * Hands out popups loaded from Resources, pooling instances per resource path and reusing any that
 * is not showing. GetPopupInstance finds or creates the instance and parents it to a canvas, then
 * fills in its texts and rebinds its buttons. The canvas comes from the sender's hierarchy, or is
 * the top overlay canvas, or is newly built. The returned popup is not shown: until the caller
 * calls Show, IsShowing stays false and the same instance can be returned again. The pool is
 * emptied whenever a scene loads in Single mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using System;

namespace VelraVel.Common.Runtime.Gui
{
    public static class PopupManager
    {
        /// <summary>
        /// Maps each resource path to every instance created for it; lists only grow until the pool
        /// is cleared.
        /// </summary>
        private static readonly Dictionary<string, List<PopupVisuals>> _popupInstances;

        static PopupManager()
        {
            _popupInstances = new Dictionary<string, List<PopupVisuals>>();
            // Registered once, when the class is first used.
            SceneManager.sceneLoaded += HandleOnSceneLoaded;
        }

        /// <summary>
        /// Finds or creates the popup, then applies texts and callbacks; returns null when no
        /// PopupVisuals prefab exists at resourcePath.
        /// </summary>
        public static PopupVisuals GetPopupInstance(Component sender, string resourcePath, string title = null, string message = null, Action acceptCallback = null, Action rejectCallback = null)
        {
            PopupVisuals popupVisuals = GetPopupVisuals(sender, resourcePath);
            SetPopupVisualsValues(popupVisuals, title, message, acceptCallback, rejectCallback);
            return popupVisuals;
        }

        private static PopupVisuals InstantiatePopupVisuals(string resourcePath)
        {
            // Resources.Load returns null when nothing at the path has a PopupVisuals component,
            // and that null is passed back to callers.
            PopupVisuals popupVisualsPrefab = Resources.Load<PopupVisuals>(resourcePath);
            if (popupVisualsPrefab == null)
            {
                return null;
            }

            PopupVisuals popupVisuals = Object.Instantiate(popupVisualsPrefab);
            // Keeps the prefab's name in place of the name Instantiate gives the clone.
            popupVisuals.name = popupVisualsPrefab.name;
            return popupVisuals;
        }

        private static PopupVisuals GetPopupVisuals(Component sender, string resourcePath)
        {
            PopupVisuals popupVisuals = null;

            // The first instance with IsShowing false is reused; only when all are showing is
            // another one instantiated and appended.
            if (_popupInstances.ContainsKey(resourcePath))
            {
                for (int i = 0; i < _popupInstances[resourcePath].Count; i++)
                {
                    if (!_popupInstances[resourcePath][i].IsShowing)
                    {
                        popupVisuals = _popupInstances[resourcePath][i];
                        break;
                    }
                }

                if (popupVisuals == null)
                {
                    popupVisuals = InstantiatePopupVisuals(resourcePath);
                    if (popupVisuals == null)
                    {
                        return null;
                    }

                    _popupInstances[resourcePath].Add(popupVisuals);
                }
            }
            else
            {
                popupVisuals = InstantiatePopupVisuals(resourcePath);
                // A path with no prefab gives null, which is neither pooled nor placed.
                if (popupVisuals == null)
                {
                    return null;
                }

                _popupInstances.Add(resourcePath, new List<PopupVisuals> {popupVisuals});
            }

            Canvas[] canvasParents = null;
            if (sender != null)
            {
                canvasParents = sender.GetComponentsInParent<Canvas>();
            }

            Canvas parentCanvas = null;

            if (canvasParents != null && canvasParents.Length > 0)
            {
                // GetComponentsInParent lists canvases from the sender upward, so the last one is
                // the outermost canvas.
                parentCanvas = canvasParents[canvasParents.Length - 1];
            }
            else
            {
                // Without a sender canvas, the screen-space overlay canvas with the highest
                // renderOrder is picked, and on a tie the later one found wins. For renderOrders
                // 2, 5, 3 the result is the canvas with 5.
                Canvas[] allCanvases = Object.FindObjectsOfType<Canvas>();
                foreach (Canvas canvas in allCanvases)
                {
                    if (canvas.renderMode != RenderMode.ScreenSpaceOverlay)
                    {
                        continue;
                    }

                    if (parentCanvas == null)
                    {
                        parentCanvas = canvas;
                    }

                    if (parentCanvas.renderOrder > canvas.renderOrder)
                    {
                        continue;
                    }

                    parentCanvas = canvas;
                }
            }

            if (parentCanvas == null)
            {
                // No overlay canvas exists, so one is built that scales against 1920x1080 with
                // width and height weighted equally.
                GameObject popupCanvas = new GameObject("Popup Canvas", typeof (Canvas), typeof (CanvasScaler), typeof (GraphicRaycaster));
                Canvas canvas = popupCanvas.GetComponent<Canvas>();
                canvas.renderMode = RenderMode.ScreenSpaceOverlay;
                canvas.targetDisplay = 0;

                CanvasScaler canvasScaler = popupCanvas.GetComponent<CanvasScaler>();
                canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                canvasScaler.referenceResolution = new Vector2(1920, 1080);
                canvasScaler.matchWidthOrHeight = 0.5f;
                canvasScaler.referencePixelsPerUnit = 100;

                GraphicRaycaster canvasGraphicRaycaster = popupCanvas.GetComponent<GraphicRaycaster>();
                canvasGraphicRaycaster.ignoreReversedGraphics = true;
                canvasGraphicRaycaster.blockingObjects = GraphicRaycaster.BlockingObjects.None;

                parentCanvas = canvas;
            }

            RectTransform popupRectTransform = popupVisuals.GetComponent<RectTransform>();
            popupRectTransform.SetParent(parentCanvas.transform);
            popupRectTransform.localScale = Vector3.one;
            // Zero offsets make the popup fill its anchored area, and moving it to last sibling
            // draws it above the canvas's other children.
            popupRectTransform.offsetMin = popupRectTransform.offsetMax = Vector2.zero;
            popupRectTransform.transform.SetAsLastSibling();

            return popupVisuals;
        }

        private static void SetPopupVisualsValues(PopupVisuals popupVisuals, string title, string message, Action acceptCallback, Action rejectCallback = null)
        {
            if (popupVisuals == null)
            {
                return;
            }

            // Texts are only overwritten when given, so null keeps whatever the instance last
            // showed.
            if (title != null)
            {
                popupVisuals.TitleText.text = title;
            }

            if (message != null)
            {
                popupVisuals.MessageText.text = message;
            }

            if (popupVisuals.AcceptButton != null)
            {
                // Clearing listeners first keeps a reused instance from also firing the callbacks
                // of its previous use.
                popupVisuals.AcceptButton.onClick.RemoveAllListeners();
                popupVisuals.AcceptButton.onClick.AddListener(() =>
                                                              {
                                                                  popupVisuals.Hide();

                                                                  // ReSharper disable once PossibleNullReferenceException
                                                                  acceptCallback?.Invoke();
                                                              });
            }

            if (popupVisuals.RejectButton != null)
            {
                popupVisuals.RejectButton.onClick.RemoveAllListeners();
                popupVisuals.RejectButton.onClick.AddListener(() =>
                                                              {
                                                                  popupVisuals.Hide();

                                                                  // ReSharper disable once PossibleNullReferenceException
                                                                  rejectCallback?.Invoke();
                                                              });
            }

            if (popupVisuals.BackgroundButton != null)
            {
                popupVisuals.BackgroundButton.onClick.RemoveAllListeners();
                // The background button behaves like reject: it hides the popup and runs
                // rejectCallback.
                popupVisuals.BackgroundButton.onClick.AddListener(() =>
                                                                  {
                                                                      popupVisuals.Hide();

                                                                      // ReSharper disable once PossibleNullReferenceException
                                                                      rejectCallback?.Invoke();
                                                                  });
            }
        }

        private static void HandleOnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            // Single loads unload the previous scenes and destroy their objects, so pooled entries
            // would refer to destroyed popups; additive loads keep the pool.
            if (loadSceneMode == LoadSceneMode.Single)
            {
                _popupInstances.Clear();
            }
        }
    }
}
