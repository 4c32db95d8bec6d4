/*
 * Carries a message and an activation code returned from application registration.
 */
namespace HandPunchServiceManager.Model
{
    public class RegisterApplicationResponse
    {
        public string Message { get; set; }

        public string ActivationCode { get; set; }
    }
}
