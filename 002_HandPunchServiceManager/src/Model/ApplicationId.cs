/*
 * Splits a combined activation string into a key, an activation code and a numeric license limit.
 */
using System;

namespace HandPunchServiceManager.Model
{
    public class ApplicationId
    {
        /// <summary>
        /// Excluded by formatters that honour NonSerialized, so only Key and ActivationCode are
        /// serialized.
        /// </summary>
        [NonSerialized]
        public LicenseLimit LicenseLimit;

        public string Key { get; set; }

        public string ActivationCode { get; set; }

        public ApplicationId()
        {
        }

        public ApplicationId(string excessActivationCode)
        {
            // If the third segment is not an integer, TryParse leaves number at 0 and the limit is
            // built from 0.
            int.TryParse((SetProperties(excessActivationCode)), out var number);
            LicenseLimit = new LicenseLimit(number);
        }

        private string SetProperties(string excessActivationCode)
        {
            // The input needs at least three underscore-separated segments; for example "K_C_10"
            // gives Key "K", ActivationCode "K_C" and returns "10".
            var keyActivation = excessActivationCode.Split(new[] { '_' });
            ActivationCode = $"{keyActivation[0]}_{keyActivation[1]}";
            Key = keyActivation[0];
            return keyActivation[2];
        }
    }
}
