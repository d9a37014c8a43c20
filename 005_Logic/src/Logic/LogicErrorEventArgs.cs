namespace Logic
{
    /// <summary>
    /// Error event arguments
    /// </summary>
    public class LogicErrorEventArgs
    {
        /// <summary>
        /// Message
        /// </summary>
        private string _errorMessage;
        #region accessors

        /// <summary>
        /// Initializes errorMessage
        /// </summary>
        /// <param name="errorMessage">error message</param>
        public LogicErrorEventArgs(string errorMessage)
        {
            _errorMessage = errorMessage;
        }
        /// <summary>
        /// Gets error message
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }
        #endregion
    }

}
