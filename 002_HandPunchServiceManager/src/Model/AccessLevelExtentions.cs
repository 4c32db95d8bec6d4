/*
 * Extension helpers for the AccessLevel enum: one turns a level into its display name, the other
 * returns the levels offered for selection.
 */
using System.Collections.Generic;

namespace HandPunchServiceManager.Model
{
    public static class AccessLevelExtentions
    {
        public static string ToStringEnum(this AccessLevel level)
        {
            switch (level)
            {
                case AccessLevel.Enroller:
                    return AccessLevel.Enroller.ToString();
                case AccessLevel.User:
                    return AccessLevel.User.ToString();
                case AccessLevel.Administrator:
                    return AccessLevel.Administrator.ToString();
                case AccessLevel.Mismatch:
                    return AccessLevel.Mismatch.ToString();
                // Any value outside the four named cases falls back to "Enroller" rather than the
                // value's own number.
                default:
                    return AccessLevel.Enroller.ToString();
            }
        }
        /// <summary>
        /// The receiver is ignored, so every level yields the same three-item list, and Mismatch is
        /// left out of it.
        /// </summary>
        public static List<AccessLevel>  ToListEnum(this AccessLevel level)
        {
            return new List<AccessLevel>() {AccessLevel.Enroller, AccessLevel.User, AccessLevel.Administrator   };
        }
    }
}
