using System.Drawing;


namespace Logic
{
    /// <summary>
    /// Image event arguments
    /// </summary>
    public class LogicImageEventArgs
    {
        /// <summary>
        /// Image
        /// </summary>
        private Image _image;
        /// <summary>
        /// Installed flag
        /// </summary>
        private bool _isInstalled;

        #region accessors

        /// <summary>
        /// Initializes image
        /// </summary>
        public LogicImageEventArgs( Image image, bool IsInstalled)
        {
            _image = image;
            _isInstalled = IsInstalled;
        }

        /// <summary>
        /// Gets image
        /// </summary>
        public Image Image
        {
            get { return _image; }
        }

        /// <summary>
        /// False if underlying mod is not installed
        /// </summary>
        public bool Installed
        {
            get { return _isInstalled; }
        }
        #endregion

    }
}
