using ApplicationLogic.DataTypes.DataObjects;

namespace ApplicationLogic
{
    /// <summary>
    /// Provides all data for a Reference-Badge, that can be displayed in a control
    /// inside a PropertyEditor.
    /// The Badges are rendered in the PropertyEditor and a Badge consumes the
    /// associated Reference, that is whatever was set to Grid.
    /// </summary>
    /// <param name="nodeReference"></param>
    /// <param name="BackColor"></param>
    /// <param name="RefIndex"></param>
    public record ReferenceBadgeData(AppNodeReference nodeReference, ColorContainer BackColor, int RefIndex, string AppNodeDisplayName)
    {

        /// <summary>
        /// Just for debugging purpose!
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return $"{this.nodeReference}";
        }

        public bool IsVisible { get; set; } = true;

        // The Following properties are not deconstructed!

        private bool _isLocalRefBadge = false;

        /// <summary>
        /// Record equality also compares these backing fields and IsVisible, not just the
        /// positional values.
        /// </summary>
        public bool IsLocalRefBadge
        {
            get => _isLocalRefBadge;
            set
            {
                _isLocalRefBadge = value;
                if (_isLocalRefBadge)
                {
                    // Turning one badge kind on turns the other off, so both are never true at
                    // once. Turning it off leaves the other alone, so both can be false.
                    _isParameterRefBadge = !_isLocalRefBadge;
                }
            }
        }

        private bool _isParameterRefBadge = false;
        public bool IsParameterRefBadge
        {
            get => _isParameterRefBadge;
            set
            {
                _isParameterRefBadge = value;
                if (_isParameterRefBadge)
                {
                    _isLocalRefBadge = !_isParameterRefBadge;
                }
            }
        }

        public string ToolTip
        {
            get
            {
                string tip = ToString();
                if (!string.IsNullOrEmpty(this.AppNodeDisplayName))
                    tip = this.AppNodeDisplayName + "\r\n" + tip;
                return tip;
            }
        }

        private static ColorContainer GetReadableForeColor(ColorContainer c)
        {
            // If the channel average is above 128 the text is black, otherwise white. For example,
            // 200, 100 and 90 average to 130, which gives black. An average of exactly 128 gives
            // white.
            if ((c.Red + c.Blue + c.Green) / 3 > 128)
                return new ColorContainer(0, 0, 0);
            else
                return new ColorContainer(255, 255, 255);
        }

        public string RefIndexString => "";
        public ColorContainer ForeGroundColor => GetReadableForeColor(BackColor);

        public ColorContainer BackGroundColor => BackColor;
    }
}
