namespace Mathematics
{
    public class TextSize
    {
        #region Private fields

        /// <summary>
        /// Fields for Width and Height.
        /// </summary>
        private double _width, _height;

        #endregion

        #region Public fields

        /// <summary>
        /// Width of text.
        /// </summary>
        public double Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        /// <summary>
        /// Height of text.
        /// </summary>
        public double Height
        {
            get
            {
                return _height;
            }
            set
            {
                _height = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates new instance of TextSize.
        /// </summary>
        /// <param name="width">Width of text.</param>
        /// <param name="height">Height of text.</param>
        public TextSize(double width, double height)
        {
            _width = width;
            _height = height;
        }

        #endregion
    }
}
