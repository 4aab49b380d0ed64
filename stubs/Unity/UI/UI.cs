// Stand-in for UnityEngine.UI: the UI components the scripts touch, with their state kept as plain data.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Material material;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour
    {
        // The Image drawn for this control: the one on its own object.
        public Image image
        {
            // Unity instead returns targetGraphic as an Image, and that Image may sit on another
            // object.
            get { return GetComponent<Image>(); }
        }

        public virtual void Select()
        {
            EventSystems.EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Selectable
    {
        public float minValue;
        public float maxValue = 1f;
        [SerializeField] private float current;

        public float value
        {
            get { return current; }
            // This stub only clamps; Unity also rounds when wholeNumbers is set and raises
            // onValueChanged.
            set { current = Mathf.Clamp(value, minValue, maxValue); }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        public float horizontalNormalizedPosition;
        public float verticalNormalizedPosition = 1f;
    }

    public class CanvasGroup : MonoBehaviour
    {
        public float alpha = 1f;
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        public AspectMode aspectMode;
        public float aspectRatio = 1f;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty here; Unity rebuilds the layout under layoutRoot at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
