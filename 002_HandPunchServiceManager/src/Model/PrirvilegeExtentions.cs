namespace HandPunchServiceManager.Model
{
    public static class PrirvilegeExtentions
    {
        /// <summary>
        /// Maps each Privilege value to its display name. Any value outside the listed cases falls
        /// back to "User", the same text as Privilege.User.
        /// </summary>
        public static string ToStringEnum(this Privilege privilege)
        {
            switch (privilege)
            {
                case Privilege.User:
                    return "User";
                case Privilege.Service:
                    return "Service";
                case Privilege.Setup:
                    return "Setup";
                case Privilege.Management:
                    return "Management";
                case Privilege.Enrollment:
                    return "Enrollment";
                case Privilege.Administrator:
                    return "Administrator";
                default:
                    return "User";
            }
        }
    }
}
