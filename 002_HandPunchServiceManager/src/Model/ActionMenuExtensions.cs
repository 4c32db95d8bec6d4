/*
 * Maps each ActionMenu value to the label shown to the user; single-word actions reuse the enum
 * name, and multi-word actions get spaced labels.
 */
namespace HandPunchServiceManager.Model
{
    public static class ActionMenuExtensions
    {
        public static string ToStringEnum(this ActionMenu actionMenu)
        {
            switch (actionMenu)
            {
                case ActionMenu.Select:
                    return ActionMenu.Select.ToString();
                case ActionMenu.Download:
                    return ActionMenu.Download.ToString();
                // Multi-word members are spelled out with spaces, for example SynchronizeHand
                // becomes "Synchronize Hand", since the enum name has none.
                case ActionMenu.SynchronizeHand:
                    return "Synchronize Hand";
                case ActionMenu.SynchronizeUser:
                    return "Synchronize User";
                case ActionMenu.CopyTo:
                    return "Copy To";
                case ActionMenu.Edit:
                    return ActionMenu.Edit.ToString();
                case ActionMenu.Delete:
                    return ActionMenu.Delete.ToString();
                case ActionMenu.ResetAction:
                    return "Reset Action";
                case ActionMenu.RestoreFromBackup:
                    return "Restore From Backup";
            }

            // Reached for any value with no case above, so an unlisted action gets an empty label
            // instead of an exception.
            return  "";
        }
    }

}
