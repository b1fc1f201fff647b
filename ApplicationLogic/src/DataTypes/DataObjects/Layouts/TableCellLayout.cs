/*
 * Describes how a table cell is drawn: background, foreground and border colours, border
 * thickness, bold and italic, background type, icon and an optional value match checker.
 * FingerPrint turns these settings into an MD5 hash and caches it in _setupKey. Every property
 * setter clears that cache, so the next read rebuilds it from the current values. Layouts whose
 * parts render to the same strings get the same fingerprint.
 */
using ApplicationLogic.Helper;

namespace ApplicationLogic.DataTypes.DataObjects.Layouts
{
    [Serializable]
    public class TableCellLayout
    {
        private ColorContainer _backCol = new ColorContainer();
        private ColorContainer _foreCol = new ColorContainer();
        private ColorContainer _borderCol = new ColorContainer();
        /// <summary>
        /// Holds four entries; the BorderThickness setter copies values into this array instead of
        /// replacing it.
        /// </summary>
        private double[] _borderThickness = new double[4];
        /// <summary>
        /// Cached fingerprint; null means GetFingerprint must compute it again.
        /// </summary>
        private string _setupKey = null;

        private string _iconKey = string.Empty;

        private bool _isBold = false;
        private bool _isItalic = false;
        private BaseValueMatchChecker? _checker = null;
        private TableCellLayoutBackground _backType = TableCellLayoutBackground.SetDefault;

        public string FingerPrint { get { return GetFingerprint(); } }
        public ColorContainer BackgroundColor
        {
            get
            {
                return _backCol;
            }
            set
            {
                _backCol = value;
                _setupKey = null;
            }
        }
        public ColorContainer ForegroundColor
        {
            get
            {
                return _foreCol;
            }
            set
            {
                _foreCol = value;
                _setupKey = null;
            }
        }
        public ColorContainer BorderColor
        {
            get
            {
                return _borderCol;
            }
            set
            {
                _borderCol = value;
                _setupKey = null;
            }
        }
        /// <summary>
        /// Only arrays of exactly four values are taken; any other array, or null, is ignored and
        /// leaves the cached fingerprint in place. Negative entries clamp to 0, so {1, -2, 0, 3} is
        /// stored as {1, 0, 0, 3}. The getter returns the backing array itself.
        /// </summary>
        public double[] BorderThickness
        {
            get
            {
                return _borderThickness;
            }
            set
            {
                if (value != null && value.Length == 4)
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value[i] >= 0d)
                        {
                            _borderThickness[i] = value[i];
                        }
                        else
                        {
                            _borderThickness[i] = 0d;
                        }
                    }

                   

                    _setupKey = null;
                }
            }
        }
        public bool IsBoldFont
        {
            get
            {
                return _isBold;
            }
            set
            {
                _isBold = value;
                _setupKey = null;
            }
        }
        public bool IsItalicFont   
        {
            get
            {
                return _isItalic;
            }
            set
            {
                _isItalic = value;
                _setupKey = null;
            }
        }
        public BaseValueMatchChecker MatchChecker
        {
            get
            {
                return _checker;
            }
            set
            {
                _checker = value;
                _setupKey = null;
            }
        }
        public TableCellLayoutBackground BackgroundType
        {
            get
            {
                return _backType;
            }
            set
            {
                _backType = value;
                _setupKey = null;
            }
        }
        public string IconKey
        {
            get
            {
                return _iconKey;
            }
            set
            {
                _iconKey = value;
                _setupKey = null;
            }
        }

        /// <summary>
        /// The hash source is joined with '|' in a fixed order: the three colours, bold, italic,
        /// the checker's IDString or "_NO_CHECKER_", background type, the trimmed icon key or
        /// "_NO_ICON_", and the four thicknesses joined by ';'.
        /// </summary>
        private string GetFingerprint()
        {
            if (string.IsNullOrEmpty(_setupKey))
            {
                try
                {
                    var hashSrc = new List<string>();
                    hashSrc.Add(_backCol.GetValueDisplayString());
                    hashSrc.Add(_foreCol.GetValueDisplayString());
                    hashSrc.Add(_borderCol.GetValueDisplayString());
                    hashSrc.Add(_isBold.ToString());
                    hashSrc.Add(_isItalic.ToString());
                    if (_checker != null)
                        hashSrc.Add(_checker.IDString);
                    else
                    hashSrc.Add("_NO_CHECKER_");
                    hashSrc.Add(_backType.ToString());
                    if (!string.IsNullOrEmpty(_iconKey))
                    {
                        hashSrc.Add(_iconKey.Trim());
                    }
                    else
                    {
                        hashSrc.Add("_NO_ICON_");
                    }
                    hashSrc.Add($"{this._borderThickness[0]};{this._borderThickness[1]};{this._borderThickness[2]};{this._borderThickness[3]}");

                    _setupKey = StringHelper.GetMD5HashString(string.Join("|", hashSrc));
                }
                catch
                {
                    //swallow
                }
            }
            // If building the hash threw, _setupKey is still null, so null is returned and the
            // next read tries again.
            return _setupKey;
        }
    }
}
