namespace BELVEDOR.NotificationPlugin
{
    // The failures of the notification preference plugin's get, set and exists.

    public class GetPreferenceException : Exception
    {
        public GetPreferenceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class SetPreferenceException : Exception
    {
        public SetPreferenceException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    public class PreferenceExistException : Exception
    {
        public PreferenceExistException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
