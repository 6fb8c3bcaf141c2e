// Stand-in for Unity UI (UnityEngine.UI): Graphic, Image, RawImage, Text, CanvasScaler and GraphicRaycaster (recorded, not drawn).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;
        [NonSerialized] Material _forRendering;
        static Material _default;

        public virtual Color color { get => m_Color; set => m_Color = value; }

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (_default == null) { _default = (Material)Activator.CreateInstance(typeof(Material), true); _default.name = "Default UI Material"; }
                return _default;
            }
        }
        /// <summary>
        /// The fallback here is a bare material created once through reflection, whereas Unity
        /// takes it from the canvas default material. Likewise, materialForRendering below gives
        /// each graphic its own copy, whereas Unity's returns the material as changed by the
        /// object's IMaterialModifier components.
        /// </summary>
        public virtual Material material { get => m_Material != null ? m_Material : defaultGraphicMaterial; set { m_Material = value; _forRendering = null; } }
        /// <summary>This graphic's own copy of its material, so changes to it (e.g. a tweened texture offset) touch only this graphic.</summary>
        public virtual Material materialForRendering => _forRendering != null ? _forRendering : _forRendering = new Material(material);
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;
        public bool fillClockwise = true;
        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get => m_Texture; set => m_Texture = value; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode;
        public ScreenMatchMode screenMatchMode;
        public Vector2 referenceResolution = new Vector2(800, 600);
        public float matchWidthOrHeight, referencePixelsPerUnit = 100;
    }

    public class GraphicRaycaster : UIBehaviour
    {
        public enum BlockingObjects { None, TwoD, ThreeD, All }
        public bool ignoreReversedGraphics = true;
        public BlockingObjects blockingObjects;
    }
}
