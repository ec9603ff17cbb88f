/*
 * Base class for screens driven by UIManager, which calls Initialize and then Show on a new
 * instance, UpdateContext when it is reused or uncovered, UpdateScreen each frame while it is
 * topmost, and Hide when it is removed. The default Show and Hide play the enter and exit sounds.
 */
using UnityEngine;

namespace Welbelor.UI
{
    public class UIScreen : MonoBehaviour
    {
        public UIScreenType Type = UIScreenType.Default;
        public UIAudioType OnEnterAudio = UIAudioType.EnterItem;
        public UIAudioType OnExitAudio = UIAudioType.ExitItem;
        protected UIManager UI;

        public virtual void Initialize(UIManager manager)
        {
            UI = manager;
        }

        public virtual void Show(UIData data)
        {
            PlayAudio(OnEnterAudio);
        }

        public virtual void UpdateContext(UIData newData)
        {

        }

        public virtual void UpdateScreen()
        {

        }

        /// <summary>
        /// Destroys the whole GameObject, so with this default a hidden screen cannot be shown
        /// again; UIManager drops it from its list right after.
        /// </summary>
        public virtual void Hide()
        {
            PlayAudio(OnExitAudio);
            Destroy(gameObject);
        }

        /// <summary>
        /// Plays nothing when AudioGlobals has no instance, or for Default and any value without a
        /// case.
        /// </summary>
        protected void PlayAudio(UIAudioType type)
        {
            if (AudioGlobals.instance != null)
            {
                AudioUI audUI = AudioGlobals.instance.audioUI;
                switch (type)
                {
                    case UIAudioType.Default:
                    default:
                        break;
                    case UIAudioType.EnterItem:
                        audUI.OnEnterItemAudio();
                        break;
                    case UIAudioType.ExitItem:
                        audUI.OnExitItemAudio();
                        break;
                    case UIAudioType.ChangeItem:
                        audUI.OnChangeItemAudio();
                        break;
                    case UIAudioType.CreditsStart:
                        audUI.OnCreditsStartAudio();
                        break;
                    case UIAudioType.CreditsStop:
                        audUI.OnCreditsStopAudio();
                        break;
                    case UIAudioType.SplashMenuOpen:
                        audUI.OnMenuOpenedAudio();
                        break;
                    case UIAudioType.SplashMenuClose:
                        audUI.OnMenuClosedAudio();
                        break;
                }
            }
        }
    }
}
