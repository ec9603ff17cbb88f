/*
 * Menu item that rebinds an InControl PlayerAction. Selecting it starts listening for a
 * replacement of the action's first binding. While listening, every input is consumed and the item
 * is marked as being modified. The first input after listening ends clears that mark and is
 * consumed too.
 */
using InControl;

namespace Welbelor.UI
{
    public class UIKeyMappingItem : UIMenuItem
    {
        public PlayerAction Mapping;

        public UIKeyMappingItem(string id, string text, PlayerAction mapping) : base(id, text)
        {
            Mapping = mapping;
        }

        public override bool ProcessInput(UIInput.InputEvent evt)
        {
            if (Mapping.IsListeningForBinding)
            {
                SetModifiedState(true);
                return true;
            }

            if (IsBeingModified)
            {
                SetModifiedState(false);
                return true;
            }

            return base.ProcessInput(evt);
        }

        protected override void Select()
        {
            if (!Mapping.IsListeningForBinding)
            {
                PlayerInput.Actions.OnKeyBindingStarted();
                // Requires the action to have at least one binding, since index 0 is replaced.
                Mapping.ListenForBindingReplacing(Mapping.Bindings[0]);
            }

            base.Select();
        }
    }
}
