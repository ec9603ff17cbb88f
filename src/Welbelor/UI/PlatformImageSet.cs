/*
 * Asset holding one platform's button sprites, created from the editor's asset menu. Single
 * sprites and sprite arrays are looked up by enum value.
 */
using UnityEngine;

namespace Welbelor.UI
{
    [CreateAssetMenu(menuName = "Universe/UI/Platform Images")]
    public class PlatformImageSet : ScriptableObject
    {
        public Sprite LoadButton;
        public Sprite BackButton;
        public Sprite NavigateButton;
        public Sprite PauseButton;
        public Sprite MovementButton;
        public Sprite ActionButton;
        public Sprite[] AllMovementButtons;
        public Sprite[] AllActionButtons;
        public Sprite[] AllPauseButtons;
        
        /// <summary>
        /// Maps each listed image type to its field; any other enum value returns null.
        /// </summary>
        public Sprite GetSprite(PlatformImageType type)
        {
            switch (type)
            {
                case PlatformImageType.LoadButton: return LoadButton;
                case PlatformImageType.BackButton: return BackButton;
                case PlatformImageType.NavigateButton: return NavigateButton;
                case PlatformImageType.PauseButton: return PauseButton;
                case PlatformImageType.MovementButton: return MovementButton;
                case PlatformImageType.ActionButton: return ActionButton;
                default: return null;
            }
        }
        
        /// <summary>
        /// Returns the stored array reference, not a copy, so a caller that edits it changes the
        /// asset itself. Unmatched types return null.
        /// </summary>
        public Sprite[] GetSpriteSet(PlatformImageSetType type)
        {
            switch (type)
            {
                case PlatformImageSetType.MovementButtons: return AllMovementButtons;
                case PlatformImageSetType.ActionButtons: return AllActionButtons;
                case PlatformImageSetType.PauseButtons: return AllPauseButtons;
                default: return null;
            }
        }
    }
}
