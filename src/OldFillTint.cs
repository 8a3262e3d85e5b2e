/*
 * Tracks keyboard selection and pointer hover as separate flags and recolors the Image from both,
 * so the fill stays highlighted until neither remains.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace OldTitleScreen
{
    public class OldFillTint : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public Image fill;
        static readonly Color Normal = new Color(0f, 0f, 0f, 1f);
        static readonly Color Active = new Color(0.4f, 0f, 0f, 1f);
        bool selected;
        bool hover;

        void Apply() {
            // With no fill assigned, the flags still update but nothing is drawn.
            if (fill != null)
                fill.color = (!selected && !hover) ? Normal : Active;
        }
        public void OnSelect(BaseEventData e)       { selected = true;  Apply(); }
        public void OnDeselect(BaseEventData e)     { selected = false; Apply(); }
        public void OnPointerEnter(PointerEventData e) { hover = true;  Apply(); }
        public void OnPointerExit(PointerEventData e)  { hover = false; Apply(); }
        /// <summary>
        /// Clears both flags so the object comes back black when re-enabled.
        /// </summary>
        void OnDisable() { selected = false; hover = false; Apply(); }
    }
}
