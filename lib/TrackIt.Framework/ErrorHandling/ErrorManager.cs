namespace TrackIt.Framework.ErrorHandling
{
    public static class ErrorManager
    {
        /// <summary>
        /// The code's default message with the parameters put in.
        /// </summary>
        public static object GetMessage(ErrorCode code, params object[] parameters)
        {
            var message = code.DefaultErrorMessage;
            return parameters == null || parameters.Length == 0 ? message : string.Format(message, parameters);
        }
    }
}
