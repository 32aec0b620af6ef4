// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Image and Text (the engine cannot be had here): they keep what
// the game sets (colour, sprite, fill, text…) and draw nothing. Cross-fades really run over the frames, on the graphic's
// CanvasRenderer, as the engine's do.
using System;
using System.Collections;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [NonSerialized] Coroutine m_Fade;

        public static Material defaultGraphicMaterial => s_DefaultUI ?? (s_DefaultUI = new Material(new Shader("UI/Default")));

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material != null ? m_Material : defaultMaterial; set => m_Material = value; }
        public virtual Material materialForRendering => material;
        public RectTransform rectTransform => transform as RectTransform;

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                return r != null ? r : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        public virtual void SetNativeSize() { }

        /// <summary>Fades the renderer's alpha to the given value over the duration (at once when inactive or with no
        /// duration); a new fade replaces the running one.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
            => CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
            => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            CanvasRenderer r = canvasRenderer;
            if (r == null || (!useRGB && !useAlpha)) return;
            Color start = r.GetColor();
            Color end = new Color(useRGB ? targetColor.r : start.r, useRGB ? targetColor.g : start.g, useRGB ? targetColor.b : start.b, useAlpha ? targetColor.a : start.a);
            if (m_Fade != null) { StopCoroutine(m_Fade); m_Fade = null; }
            if (start == end) return;
            if (duration <= 0f || !gameObject.activeInHierarchy)
            {
                r.SetColor(end);
                return;
            }
            m_Fade = StartCoroutine(Fade(r, start, end, duration));
        }

        IEnumerator Fade(CanvasRenderer r, Color start, Color end, float duration)
        {
            float elapsed = 0f;
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                r.SetColor(Color.Lerp(start, end, Mathf.Clamp01(elapsed / duration)));
                yield return null;
            }
            r.SetColor(end);
            m_Fade = null;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }

        /// <summary>Shown instead of the sprite while set (the sprite swap of buttons uses it).</summary>
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set => m_OverrideSprite = value; }

        /// <summary>Kept between 0 and 1.</summary>
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

        /// <summary>Sizes the element to the sprite's pixel size.</summary>
        public override void SetNativeSize()
        {
            Sprite s = overrideSprite;
            if (s != null && rectTransform != null) rectTransform.sizeDelta = s.rect.size;
        }
    }

    /// <summary>The legacy text component: the text as set.</summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }
}
