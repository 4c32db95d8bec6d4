/*
 * Extends TACode with Value, which returns the item's hash code as an integer.
 */
using HandPunchServiceManager.Model;

namespace HandPunchServiceManager.Model
{
    public static class ExtentionTACode
    {
        public static int Value(this TACode item)
        {
            return item.GetHashCode();
        }
    }
}
