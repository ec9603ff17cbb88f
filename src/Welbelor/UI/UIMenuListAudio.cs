/*
 * Plays menu navigation sounds through the global audio UI: Hook looks it up via Init and
 * subscribes to a list control's highlight and submenu events, while the public handlers can also
 * be called directly.
 */
using UnityEngine;

namespace Welbelor.UI
{
    public class UIMenuListAudio : MonoBehaviour
    {
        private AudioUI audUI = null;

        public void Init()
        {
            if (AudioGlobals.instance != null)
            {
                audUI = AudioGlobals.instance.audioUI;
            } 
        }

        /// <summary>
        /// Nothing is subscribed when no audio UI exists; the controls' own calls then play nothing.
        /// </summary>
        public void Hook(UIMenuListControl list)
        {
            Init();            
            if (audUI == null)
            {
                return;
            }
            list.OnTryChangeHighlightedItem += HandleHighlightedItemChanged;
            list.OnEnterSubmenu += HandleEnterSubmenu;
            list.OnExitSubmenu += HandleExitSubmenu;
        }

        public void HandleExitSubmenu()
        {
            audUI?.OnExitItemAudio();
        }

        public void HandleEnterSubmenu()
        {
            audUI?.OnEnterItemAudio();
        }

        /// <summary>
        /// Attempts that leave the highlight unchanged make no sound; no null check is needed
        /// because this handler is only subscribed when audUI exists.
        /// </summary>
        private void HandleHighlightedItemChanged(bool changed)
        {
            if (!changed)
            {
                return;
            }
            audUI.OnChangeItemAudio();
        }

        public void HandleItemValueModified()
        {
            audUI?.OnChangeItemAudio();
        }
    }
}
