namespace TrackIt.Core.BLL.Administration
{
    /// <summary>
    /// Class for VerifyProperties responce.
    /// </summary>
    public class ConnectionResult
    {
        /// <summary>
        /// Error code
        /// </summary>
        private int _errorCode;
        /// <summary>
        /// Info defines if connection has been etablished
        /// </summary>
        private bool _isConnectionEstablished;

        /// <summary>
        /// ErrorCode defaults to 0 and ConnectionEstablished to false. Nothing here keeps the two
        /// consistent with each other.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
            }
        }

        public bool ConnectionEstablished
        {
            get
            {
                return _isConnectionEstablished;
            }
            set
            {
                _isConnectionEstablished = value;
            }
        }
    }
}
