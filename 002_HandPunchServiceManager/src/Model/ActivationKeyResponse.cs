/*
 * Holds a message and an activation code returned as a response.
 */
namespace HandPunchServiceManager.Model
{
    public class ActivationKeyResponse
    {
        public string Message { get; set; }

        public string ActivationCode { get; set; }

    }
}
