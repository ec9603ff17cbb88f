/*
 * Navigation entry, either a back link flagged by IsBackNavigation or a link that carries the
 * target menu model.
 */
namespace Welbelor.UI
{
    public class UIMenuLinkItem : UIMenuItem
    {
        public UIMenuModel Target;
        public bool IsBackNavigation;

        public UIMenuLinkItem(string id, string text, bool isBackNavigation) : base(id, text)
        {
            IsBackNavigation = isBackNavigation;
        }
        
        public UIMenuLinkItem(string id, string text, UIMenuModel target) : base(id, text)
        {
            Target = target;
        }
    }
}
