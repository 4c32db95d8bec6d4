/*
 * Holds two license-key status texts as assignable public static fields.
 */
namespace HandPunchServiceManager.Messages
{
    public static class MessagesService
    {
        public static string KeyIsCorrupted = "Key is corrupted.";
        public static string ValidKey = "Valid Key.";
    }
}
