/*
 * Holds one public string constant for the edition code.
 */
using HandPunchServiceManager.Model;

namespace HandPunchServiceManager.Model
{
    public class HandPunchConstants
    {
        public const string EditionCode = "A1";
    }
}
